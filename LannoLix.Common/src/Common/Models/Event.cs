/*
 * Plain data record of an integer id plus a date and description kept as strings.
 */
namespace LannoLix.Common.Models
{
    public class Event
    {
        public Event() { }

        public int Id { get; set; }
        public string Date { get; set; }
        public string Description { get; set; }
    }
}
