/*
 * Holds per-session static values; username is set by Fnc_LoginScreen.LogUser once a login
 * succeeds.
 */
namespace IxvaVia.General
{
    public class GetUsersInformations
    {

        public GetUsersInformations() { 
        
        }


        public class GetUsersInformationsValue 
        {
            public static string username { get; set; }
            public static string AppHistoryNavigation { get; set; }
        }
    }
}
