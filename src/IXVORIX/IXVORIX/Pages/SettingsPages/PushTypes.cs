/*
 * Constants for the kinds of push and email notification a user can switch on or off, each value
 * spelled the same as its field name.
 */
namespace IXVORIX.Pages
{
    // target_type values of update_push_settings
    public static class PushTypes
    {
        /// <summary>
        /// Because value and name match, nameof on a field yields the same string as the field
        /// itself.
        /// </summary>
        public const string push_news = "push_news";
        public const string push_incoming_arrive = "push_incoming_arrive";
        public const string push_selftake_arrive = "push_selftake_arrive";
        public const string email_push_news = "email_push_news";
        public const string push_important_news = "push_important_news";
        public const string push_cs_reply = "push_cs_reply";
    }
}
