/*
 * One round of a challenge: category id, name and image, the id of the user who chose the
 * category, its questions and a sequence number. CategoryId is nullable, and QuizCategory turns a
 * null into 0.
 */
using GalveLix.Helpers;
using System.Collections.Generic;

namespace GalveLix.Models
{
    public class Round : ObservableObject
    {
        public int Id { get; set; }
        public int? CategoryId { get; set; }
        public string CategoryName { get; set; }
        public string CategoryImageUrl { get; set; }
        public string CategoryChosenByQuizUserId { get; set; }
        public List<Question> Questions { get; set; }      
        public int Sequence { get; set; }
    }
}
