using BradeLin;
using BradeLin.UI;
using EvbeBexConfig;
using System;

namespace BradeLin.UI.Application
{
    /// <summary>
    /// Delegate to process selected navigator
    /// </summary>
    public delegate void NavigatorSelectedDelegate(NavigatorType navigator);
}
