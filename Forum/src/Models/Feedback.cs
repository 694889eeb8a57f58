/*
 * Callback type that takes a single message string and returns nothing.
 */
namespace Forum.Models
{
    public delegate void Feedback(string message);
}
