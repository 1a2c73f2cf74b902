/*
 * Gives the fixed path of the XML file the silent migration stores settings in; its folder also
 * receives external database copies.
 */
namespace MigrationLogic
{
    public class Properties
    {
        public static string MigrationSettingsFile{
            get
            {
                return "/usr/settings/MigrationSettings.xml";
            }
            
        }

        
    }
}
