using System.Windows.Forms;
using System.Resources;
using CymeNix.Framework;
using CymeNix.Framework.UI;
using CymeNix.Supervisor.UI;
using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.VS;

namespace CymeNix.Supervisor
{
}
