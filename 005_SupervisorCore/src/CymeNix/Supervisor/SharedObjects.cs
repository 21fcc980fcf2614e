using System.Windows.Forms;
using System.Resources;
using CymeNix.Framework;
using CymeNix.Framework.UI;
using CymeNix.Supervisor.UI;
using CymeNix.Supervisor.Objects;

namespace CymeNix.Supervisor
{
}
