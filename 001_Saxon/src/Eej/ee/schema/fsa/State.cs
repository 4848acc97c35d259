using System.Collections.Generic;

namespace Saxon.Eej.ee.schema.fsa
{
/**
 * An entry in a state transition table, which causes a transition to a new state
 * if the token matches the token for this transition
 */
    public interface State
    {
        /**
        * Get the transition for a given token
        * @param token the element particle (or wildcard specifier) that can appear at this point
        * @param type identifies the complexType containing the current element declaration (not necessarily
        * the actual containing type, but the one used for look-up in case of particle overlap)
        * @param schema the schema
        * @return the transition, if one is found; or null otherwise
        */

        Edge getTransition(int token, UserComplexType type, PreparedSchema schema);
        
        /// <summary>
        /// True if the content model may end in this state.
        /// </summary>
        bool isFinalState();

        string listAllowedElements();
        
        /// <summary>
        /// These are checked when no named transition matches the token.
        /// </summary>
        Edge[] getWildcardEdges();
        
        IEnumerable<Edge> getEdges();
        
    }
}
