using Saxon.Hej.s9api;

namespace Saxon.Hej.expr.parser
{
    /// <summary>
    /// An immutable location: system id, line number and column number.
    /// </summary>
    public class Loc : Location
    {
        private readonly string systemId;
        private readonly int lineNumber;
        private readonly int columnNumber;

        /// <summary>The unknown location.</summary>
        public static readonly Loc NONE = new Loc(null, -1, -1);

        public Loc(string systemId, int lineNumber, int columnNumber)
        {
            this.systemId = systemId;
            this.lineNumber = lineNumber;
            this.columnNumber = columnNumber;
        }

        /// <summary>Ask whether a location is null or tells nothing: no system id and no line number.</summary>
        public static bool isUnknown(Location location)
        {
            return location == null || (location.getSystemId() == null && location.getLineNumber() == -1);
        }

        public string getSystemId()
        {
            return systemId;
        }

        public string getPublicId()
        {
            return null;
        }

        public int getLineNumber()
        {
            return lineNumber;
        }

        public int getColumnNumber()
        {
            return columnNumber;
        }

        public Location saveLocation()
        {
            return this;
        }
    }
}
