/*
 * Two-character codes for reservation requests and for reservation responses, kept as separate
 * groups of values.
 */
namespace CyveZo.App.Accessory.Device
{
    public class RequestReservationCode
    {
        // Request codes
        public static string ReservationActivate => "10";
        public static string ReservationDeactivate => "11";

        // Response codes
        public static string NormalState => "00";
        public static string ReservationIsGranted => "01";
        public static string ReservationIsRevoked => "02";
    }
}
