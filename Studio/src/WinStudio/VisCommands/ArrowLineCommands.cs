using WinStudio.VisPropertyBox;
using VisTool;
using WinStudio.VisDatamap;

namespace WinStudio.VisCommands
{
}
