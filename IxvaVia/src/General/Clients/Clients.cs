/*
 * Keeps the fields of one client as static properties of a nested class, so the values are shared
 * across the whole process. Any screen that writes them replaces what another screen stored. Apart
 * from Id, the property names match the columns that Fnc_Database_Clients adds to the clients
 * table.
 */
namespace IxvaVia.General.Clients
{
    public class Clients
    {
        public Clients() { 
        }




        /// <summary>
        /// Because every member is static, only one client's data can be held at a time, and
        /// nothing here clears the values between uses.
        /// </summary>
        public class ClientsSettings
        {
            public static string clientCode { get; set; }

            public static int Id { get; set; }
            public static string clientName { get; set; }
            public static string clientWebsite { get; set; }
            public static string clientPhone{ get; set; }
            public static string clientPaymentType{ get; set; }
            public static string clientPaymentTerm{ get; set; }
            public static string clientAddressLine1{ get; set; }
            public static string clientAddressLine2{ get; set; }
            public static string clientEmail{ get; set; }
            public static string clientTransportType{ get; set; }
            public static string clientDBA{ get; set; }
            public static string clientPrincipalName{ get; set; }
            public static string clientPrincipalCellPhone{ get; set; }
            public static string clientSecondContactName{ get; set; }
            public static string clientSecondContactEmail{ get; set; }
            public static string clientFaxPhone{ get; set; }
            public static string clientOtherPhone{ get; set; }
            public static int clientNEQ{ get; set; }

            public static string clientPostalCode{ get; set; }

            public static string clientComments{ get; set; }

            public static string clientCDL{ get; set; }

            public static string clientCNESST { get; set; }
            public static bool IsActive { get; set; }
        }



    }
}
