/*
 * One sent SMS: phone, text and send time; OutDateTimeSent passes the stored time through
 * ToDateTimeString(false).
 */
namespace GalvaTia.Models
{
    public class SMSModel
    {
        public string Telephone { get; set; }

        public string Message { get; set; } 

        public string DateTimeSent { get; set; }

        public string OutDateTimeSent => DateTimeSent.ToDateTimeString(false);
    }
}
