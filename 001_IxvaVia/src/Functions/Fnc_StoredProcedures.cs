using System.Windows;

namespace IxvaVia.Functions
{
    public class Fnc_StoredProcedures
    {
        public const string sqlClientVehicleConfiguationAdd = "sp_ClientVehicleConfigurationAdd";
    }
}
