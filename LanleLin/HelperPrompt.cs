/*
 * Asks for a fuzz distance and falls back to the supplied default when no number is given.
 */
using System;
using Autodesk.AutoCAD.EditorInput;

namespace LanleLin
{
    public class HelperPrompt
    {
        public static Tuple<PromptStatus, double> GetDoubleFuzzDistance(Editor ed, double defaultFuzzDistance)
        {
            var pdo = new PromptDoubleOptions(
                    string.Format("\nEnter the fuzz distance for connecting strings (default: {0}): ",
                                  defaultFuzzDistance))
            {
                AllowNone = true
            };
            PromptDoubleResult pdr = ed.GetDouble(pdo);
            // The status is passed through so callers can tell Enter from cancel. With default
            // 0.5, pressing Enter gives (None, 0.5), cancelling gives (Cancel, 0.5), and typing 2
            // gives (OK, 2).
            var result = new Tuple<PromptStatus, double>(pdr.Status,
                pdr.Status == PromptStatus.OK ? pdr.Value : defaultFuzzDistance);
            return result;
        }
    }
}
