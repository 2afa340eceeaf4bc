/*
 * Declares a class that holds no state and has only an empty constructor.
 */
namespace RALBEVAN.RENNEDOR.Library_Objects.BaseObjects
{
    public class RallarexToRennedorAddressLookup
    {
        public RallarexToRennedorAddressLookup()
        {
        }
    }
}
