namespace Saxon.Hej.expr.parser
{
    using Saxon.Hej.om;
    using Saxon.Hej.type;

    /// <summary>
    /// Describes the role an expression plays (an argument of a function, the value of a variable, ...),
    /// so that a type error in it can be reported in terms the user recognises, with the right error code.
    /// </summary>
    public class RoleDiagnostic
    {
        public const int FUNCTION = 0;
        public const int VARIABLE = 3;
        /// <summary>An attribute of an instruction; the operand is written "instruction/attribute".</summary>
        public const int INSTRUCTION = 4;
        /// <summary>The operand of an expression such as "treat as"; the operation names the expression.</summary>
        public const int TYPE_OP = 5;
        public const int FUNCTION_RESULT = 6;
        public const int TEMPLATE_RESULT = 7;
        public const int PARAM = 8;
        /// <summary>Any other role; the operation is the whole description.</summary>
        public const int MISC = 9;
        public const int UPDATING_EXPR = 10;

        private readonly int kind;
        private readonly string operation;
        private readonly int operand;
        private string errorCode = "XPTY0004";

        /// <param name="kind">one of the role constants</param>
        /// <param name="operation">the name of the function, variable, instruction or expression</param>
        /// <param name="operand">the position of the operand or argument, from zero</param>
        public RoleDiagnostic(int kind, string operation, int operand)
        {
            this.kind = kind;
            this.operation = operation;
            this.operand = operand;
        }

        public RoleDiagnostic(int kind, string operation, int operand, string errorCode) : this(kind, operation, operand)
        {
            this.errorCode = errorCode;
        }

        public string getErrorCode() => errorCode;

        public void setErrorCode(string code)
        {
            errorCode = code;
        }

        /// <summary>The role in words, e.g. "first argument of fn:apply()".</summary>
        public string getMessage()
        {
            switch (kind)
            {
                case FUNCTION:
                    return ordinal(operand + 1) + " argument of " + (operation.EndsWith("()") ? operation : operation + "()");
                case VARIABLE:
                    return "value of variable $" + operation;
                case INSTRUCTION:
                    int slash = operation.IndexOf('/');
                    return slash < 0 ? operation : "@" + operation.Substring(slash + 1) + " attribute of " + operation.Substring(0, slash);
                case TYPE_OP:
                    return "operand of '" + operation + "'";
                case FUNCTION_RESULT:
                    return "result of " + operation;
                case TEMPLATE_RESULT:
                    return "result of template rule " + operation;
                case PARAM:
                    return "value of parameter $" + operation;
                case UPDATING_EXPR:
                    return ordinal(operand + 1) + " operand of '" + operation + "' expression";
                default:
                    return operation;
            }
        }

        /// <summary>The message for a supplied item that is not an instance of the required item type.</summary>
        public string composeErrorMessage(ItemType requiredItemType, Item item, TypeHierarchy th)
        {
            return "Required item type of " + getMessage() + " is " + requiredItemType + "; supplied value has item type " + Saxon.Hej.type.Type.displayTypeName(item);
        }

        /// <summary>The message for a supplied expression whose static item type excludes the required item type.</summary>
        public string composeErrorMessage(ItemType requiredItemType, ItemType suppliedItemType)
        {
            return "Required item type of " + getMessage() + " is " + requiredItemType + "; supplied value has item type " + suppliedItemType;
        }

        private static string ordinal(int n)
        {
            switch (n)
            {
                case 1: return "first";
                case 2: return "second";
                case 3: return "third";
                default: return n + (n % 10 == 1 && n % 100 != 11 ? "st" : n % 10 == 2 && n % 100 != 12 ? "nd" : n % 10 == 3 && n % 100 != 13 ? "rd" : "th");
            }
        }
    }
}
