/*
 * A single shared final state with no transitions and no wildcard edges, so it offers no
 * transition for any element and lists no allowed elements.
 */
using System.Collections.Generic;

namespace Saxon.Eej.ee.schema.fsa
{
	
	public class SuffixState : State
	{
		
		static readonly SuffixState THE_INSTANCE = new SuffixState();
		
		
		private SuffixState()
		{
		}
		
		
		public static SuffixState getInstance()
		{
			return THE_INSTANCE;
		}
		
		
		public Edge getTransition(int token, UserComplexType type, PreparedSchema schema)
		{
			return null;
		}
		
		
		public bool isFinalState()
		{
			return true;
		}
		
		
		public string listAllowedElements()
		{
			return "";
		}
		
		
		public Edge[] getWildcardEdges()
		{
			return new Edge[0];
		}
		

        public IEnumerable<Edge> getEdges() {
            return new List<Edge>(); // an empty enum
        }
	}
}
