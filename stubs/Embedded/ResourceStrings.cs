// Stand-in for the program's hidden resource strings (Embedded.ResourceStrings).
// The program hides these strings from readers; by the owner's rule they are not decoded
// and no plain text takes their place. Each id comes back as its own decimal digits, so
// registry paths and value names become the ids, and a DWord value still converts.
using System;

namespace Embedded
{
    public class ResourceStrings
    {
        public static String ReadString(int id)
        {
            return id.ToString();
        }
    }
}
