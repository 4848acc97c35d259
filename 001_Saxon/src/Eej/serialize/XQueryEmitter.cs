using Saxon.Hej.str;
using Saxon.Hej.serialize;

namespace Saxon.Eej.serialize
{
	/// <summary>
	/// This Emitter allows XML to be generated using a more XQuery-friendly lexical convention
	/// </summary>
	public class XQueryEmitter : XMLEmitter
	{

        /// <summary>
        /// Inside a "{...}" region, markers are inserted around the braces and around string
        /// literals before normal escaping. "{{" does not open a region.
        /// </summary>
        protected internal override void writeEscape(UnicodeString chars, bool inAttribute)
        {
            bool inBraces = false;
            chars = chars.tidy();
            // Twenty extra characters of capacity leave room for the inserted markers.
            TwineBuilder fsb = TwineBuilder.make(chars.length32() + 20);
            for (int i = 0; i < chars.length(); i++)
            {
                int c = chars.codePointAt(i);
                if (!inBraces && c == '{' && i + 1 < chars.length() && chars.codePointAt(i + 1) == '{')
                {
                    // "{{" is a brace written as such, not the start of a region
                    fsb = fsb.append(c);
                    i++;
                }
                else if (!inBraces && c == '{')
                {
                    inBraces = true;
                    // The marker goes in before the brace, because the brace itself is appended at
                    // the end of the loop body. So "{x}" becomes "\0{x\0}".
                    fsb = fsb.append('\0');   // XQuery braced expression delimiter
                }
                else if (inBraces && c == '}')
                {
                    inBraces = false;
                    fsb = fsb.append('\0');   // XQuery braced expression delimiter
                }
                else if (inBraces && c == '"')
                {
                    fsb = fsb.append('\0');   // XQuery braced expression delimiter
                    // The loop copies the opening quote and the literal's content. i-- then leaves
                    // the closing quote to be appended at the end of the loop body, so {"ab"}
                    // becomes \0{\0"ab\0"\0}.
                    i++;
                    do
                    {
                        fsb = fsb.append(c);
                        c = i < chars.length() ? chars.codePointAt(i++) : -1;
                    } while (c != '"' && c >= 0);
                    if (c < 0)
                    {
                        break;   // an unterminated literal runs to the end
                    }
                    fsb = fsb.append('\0');   // XQuery braced expression delimiter
                    i--;
                }
                else if (inBraces && c == '\'')
                {
                    fsb = fsb.append('\0');   // XQuery braced expression delimiter
                    i++;
                    do
                    {
                        fsb = fsb.append(c);
                        c = i < chars.length() ? chars.codePointAt(i++) : -1;
                    } while (c != '\'' && c >= 0);
                    if (c < 0)
                    {
                        break;   // an unterminated literal runs to the end
                    }
                    fsb = fsb.append('\0');   // XQuery braced expression delimiter
                    i--;
                }
                fsb = fsb.append(c);                
            }
            base.writeEscape(fsb.toUnicodeString(), inAttribute);
        }

    }

}
