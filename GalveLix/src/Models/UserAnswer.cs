/*
 * Links a question id to a nullable IsCorrect flag, so null stays distinct from false.
 */
namespace GalveLix.Models
{
    public class UserAnswer
    {
        public int QuestionId { get; set; }

        public bool? IsCorrect { get; set; }
    }
}
