/*
 * Pairs an integer identifier with a string value. StoreValues writes each pair as a Value element
 * with an Identifier attribute, and applyStoredSettings rebuilds the list from that file.
 */
namespace MigrationLogic
{
    public class DataHolderClass
    {
        private int identifier;
        private string value;

        public int Identifier {
            get {
                return identifier;
            }
            set {
                identifier = value;
            }
        }

        public string Value {
            get {
                return this.value;
            }
            set {
                this.value = value;
            }
        }
    }
}
