/*
 * Quiz category built from a round's category fields. A null CategoryId becomes 0, and a null
 * round leaves every field at its default.
 */
using System.Collections.Generic;

namespace GalveLix.Models
{
    public class QuizCategory
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string ImageUrl { get; set; }

        public QuizCategory() { }

        public QuizCategory(Round round)
        {
            if(round != null)
            {
                Id = round.CategoryId.GetValueOrDefault();
                Name = round.CategoryName;
                ImageUrl = round.CategoryImageUrl;
            }
        }

    }
}
