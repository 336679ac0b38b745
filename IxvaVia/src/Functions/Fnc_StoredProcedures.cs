/*
 * Keeps a stored procedure name as a constant so callers share one spelling.
 */
using System.Windows;

namespace IxvaVia.Functions
{
    public class Fnc_StoredProcedures
    {
        public const string sqlClientVehicleConfigurationAdd = "sp_ClientVehicleConfigurationAdd";
    }
}
