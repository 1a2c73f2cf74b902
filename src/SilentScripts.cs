using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using log4net;
using log4net.Config;
using BusinessSystemExternalControlsLibrary;


namespace MigrationLogic
{
    public class SilentScripts
    {
       

        public static void SilentMigration()
        {

            
        }
    }
}
