/*
 * Exposes the desktop list to a tray host as an ITrayProgram exported through MEF. OnStartup must
 * run first: it builds the single tray menu entry and creates the one DesktopList that every later
 * click reuses. The menu entry calls showDesktop, which shows that form modally.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Drawing;
using TrayRunner;

namespace ShowDesktopIcons
{
    [Serializable,Export(typeof(ITrayProgram))]
    public class ShowDesktop : ITrayProgram
    {


        private DesktopList _list;
        #region ITrayProgram Members
        public string ProgramName
        {
            get { return "Show Desktop Icons"; }
        }

        public string IconFileName
        {
            get { return "App.ico"; }
        }

        public string Description
        {
            get
            {
                return "Shows a list of visible desktop icons to allow quick activation";
            }
        }

        public Icon ProgramIcon
        {
            get { return null; }
        }
        #endregion

        #region ITrayProgram Members

        public void OnStartup()
        {

            _trayMenuItems = new SortedDictionary<string, EventHandler>();
            _trayMenuItems.Add("Show Desktop Icons", new EventHandler(showDesktop));
            _list = new DesktopList();

        }


        /// <summary>
        /// Null until OnStartup runs.
        /// </summary>
        SortedDictionary<string, EventHandler> _trayMenuItems;
        public SortedDictionary<string, EventHandler> TrayMenuItems
        {
            get
            {
                return _trayMenuItems;
            }
            
        }
        #endregion

        #region ITrayProgram Members

        public void OnShutdown()
        {
        }

        #endregion

        #region ITrayProgram Members

        public void showDesktop(object sender, EventArgs e)
        {
            // Each showing blocks until the form closes; closing hides the form rather than
            // disposing it, so the next click shows the same instance.
            _list.ShowDialog();
        }
        public void KeepAlive()
        {
        }
        #endregion
    }
}
