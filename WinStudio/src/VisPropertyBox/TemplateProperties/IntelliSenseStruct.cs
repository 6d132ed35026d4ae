/*
 * Groups a name, an IntelliSenseState and an integer priority behind plain get/set properties.
 * Because it is a struct, each copy is independent, and changing a copy's values leaves the
 * original unchanged.
 */
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using VisIntelliSense;
using WinStudio;

namespace WinStudio.VisPropertyBox.TemplateProperties
{
    public struct IntelliSenseStruct
    {
        private string name;
        private IntelliSenseState state;
        private int priority;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public IntelliSenseState State
        {
            get { return state; }
            set { state = value; }
        }

        public int Priority
        {
            get { return priority; }
            set { priority = value; }
        }
    }
}
