using BradeLin;
using BradeLin.UI;
using WelviRex.App.Enums;
using System;

namespace BradeLin.UI.Application
{
    /// <summary>
    /// Delegate to process selected gender
    /// </summary>
    public delegate void GenderSelectedDelegate(Gender gender);
}
