/*
 * Extension method writing formatted messages to debug output from any object.
 */
using System;
using System.Diagnostics;

namespace LanlaVan
{
    public static class OutputWindow
    {
        public static void Report(this Object instance, string format, params Object[] data)
        { Debug.WriteLine(format, data); }
    }
}
