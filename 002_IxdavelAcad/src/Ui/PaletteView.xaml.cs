/*
 * Holds the state of a palette user control: a settings view created with the control, plus fields
 * for loading, pole, sheet and route data.
 */
using System.Windows.Controls;
using System.Windows;
using System.Collections.Generic;
using Ixdavel.Acad;
using Autodesk.AutoCAD.Geometry;

namespace Ixdavel.Acad.Ui
{
    /// <summary>
    /// Панель «АКАД+».
    /// </summary>
    public partial class PaletteView : UserControl
    {
        /// <summary>
        /// Created with the control, so every read returns the same instance.
        /// </summary>
        public SettingsView Settings { get; } = new SettingsView();
        /// <summary>
        /// Reads through Settings, so both properties give the same object.
        /// </summary>
        private SettingsView Settings2 { get { return this.Settings; } }
        private string _vruEntryKey;
        private bool _loading;
        private string _loadMethod;
        private ProjectSettings _hidden;
        private PoleRecord _pole;
        private string _sheetPath;
        private readonly GuideCard _guide;
        private TpRecord _tp;
        private Dictionary<int, string> _poleLines;
        private RouteState2 _route;
    }
}
