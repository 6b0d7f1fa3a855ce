using System;
using System.Collections.Generic;
using System.Linq;
using App.Text;
using TkSection = Ixdavel.Core.Kl.TkSection;

namespace Ixdavel.Acad
{
    public partial class Commands
    {
    }
}
