/*
 * Starts the Windows Forms app with visual styles on and runs its message loop under a new
 * appContextDevice context.
 */
using System;
using System.Windows.Forms;
using MelriZa;

namespace NommoV2ProCustomerFWUpdater
{
    static class Program
    {
        /// <summary>
        /// 應用程式的主要進入點。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new appContextDevice());
        }
    }
}
