/*
 * Declares two logging callbacks, each taking a method name string first.
 */
using System;

namespace SolvoTia
{
    public delegate void LoggerErrorDelegate(String method, String s);
    /// <summary>
    /// Callers may omit header, which then arrives as null.
    /// </summary>
    public delegate void LoggerExceptionDelegate(String method, Exception ex, String header = null);
}
