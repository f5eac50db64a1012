using System.Windows.Forms;

namespace nsCyvaBex
{
}
