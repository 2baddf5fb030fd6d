/*
 * Static helpers that send one line to every registered Trace listener and flush right away; null
 * input is dropped, and a formatting failure is swallowed but still followed by a flush.
 */
using System.Diagnostics;

namespace DorreZo.Utils
{
    public class DBTrace
    {
        public static void Write(object o)
        {
            if (o == null) return;

            Trace.WriteLine(o);
            Trace.Flush();
        }

        public static void Write(string s, params object[] paramValues)
        {
            if (s == null) return;

            try
            {
                // Without arguments the text is written as is, so braces in it cannot cause a
                // format error.
                if (paramValues != null && paramValues.Length > 0)
                {
                    string msg = string.Format(s, paramValues);
                    Trace.WriteLine(msg);
                }
                else
                {
                    Trace.WriteLine(s);
                }
            }
            catch
            {
            }

            Trace.Flush();
        }
    }
}
