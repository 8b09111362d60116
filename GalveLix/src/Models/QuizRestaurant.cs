/*
 * Restaurant ranking row with its id, name, total points and position. It holds no logic.
 */
namespace GalveLix.Models
{
    public class QuizRestaurant
    {
        public int RestaurantId { get; set; }
        public string RestaurantName { get; set; }
        public int TotalPoints { get; set; }
        public int Position { get; set; }
    }
}
