/*
 * Quiz question holding two Answer lists, Answers and UsersAnswers, plus an id, a name and a
 * Sequence number. It carries data only.
 */
using System.Collections.Generic;

namespace GalveLix.Models
{
    public class Question
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int Sequence { get; set; }
        public List<Answer> Answers { get; set; }
        public List<Answer> UsersAnswers { get; set; }
    }
}
