/*
 * Gives read-only access to the details of a schema validation failure, with each property
 * forwarding to the wrapped underlying failure on every read.
 */
using Saxon.Hej.type;

namespace Saxon.Api
{
public class ValidationFailure
{
   private readonly Saxon.Hej.type.ValidationFailure failure;

   internal ValidationFailure(Saxon.Hej.type.ValidationFailure failure) {
       this.failure = failure;
   }

   public int ColumnNumber => failure.getColumnNumber();
   public string ConstraintClauseNumber => failure.getConstraintClauseNumber();
   public string ConstraintName => failure.getConstraintName();
   public string ConstraintReference => failure.getConstraintReference();
   /// <summary>
   /// ContextPath and Path turn the underlying path objects into strings with ToString on every
   /// access, so no string is kept between reads.
   /// </summary>
   public string ContextPath => failure.getContextPath().ToString();
   public string ErrorCode => failure.getErrorCode();
   public int LineNumber => failure.getLineNumber();
   public string Message => failure.getMessage();
   public string Path => failure.getPath().ToString();
   public string PublicId => failure.getPublicId();
   public int SchemaPart => failure.getSchemaPart();
   public string SystemId => failure.getSystemId();
}
}
