/*
 * Draws a challenge's rounds as equal-width numbered boxes in a single grid row, rebuilding the
 * whole row on each SetChallenge call.
 */
using System;
using GalveLix.Helpers;
using GalveLix.Models;
using Xamarin.Forms;

namespace GalveLix.Screens.Common
{
    /// <summary>
    /// A challenge's rounds as a row of numbered boxes: the rounds played so far and the current
    /// one, which is highlighted.
    /// </summary>
    public class ChallengeRoundBar : ContentView
    {
        /// <summary>
        /// One star-width column per round, so every box gets the same share of the width.
        /// </summary>
        private readonly Grid roundsLayout;

        public ChallengeRoundBar()
        {
            roundsLayout = new Grid
            {
                ColumnSpacing = 4,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            Content = roundsLayout;
        }

        /// <summary>
        /// Shows the challenge's rounds, CurrentRound (counted from 1) highlighted.
        /// </summary>
        public void SetChallenge(Challenge challenge)
        {
            // Both children and columns are cleared so that repeated calls do not leave a previous
            // challenge's boxes or columns behind.
            roundsLayout.Children.Clear();
            roundsLayout.ColumnDefinitions.Clear();

            // The larger of the Rounds count and CurrentRound, so the current round always has a
            // box. Example: two rounds in Rounds and CurrentRound 3 give boxes 1 to 3 with 3
            // highlighted; null Rounds and CurrentRound 0 give no boxes.
            int roundsCount = Math.Max(challenge.Rounds?.Count ?? 0, challenge.CurrentRound);
            for (int round = 1; round <= roundsCount; round++)
            {
                bool isCurrent = round == challenge.CurrentRound;
                roundsLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                // Rounds count from 1 and columns from 0, hence column round - 1; StyleId names
                // each box "round" plus its number.
                roundsLayout.Children.Add(new Frame
                {
                    StyleId = "round" + round,
                    Padding = new Thickness(0),
                    HeightRequest = 32,
                    CornerRadius = 6,
                    HasShadow = false,
                    BackgroundColor = isCurrent ? ThemeHelper.QuizPinkColor : ThemeHelper.QuizPrimaryDarkColor,
                    Content = new Label
                    {
                        Text = round.ToString(),
                        TextColor = Color.White,
                        FontSize = 14,
                        FontAttributes = isCurrent ? FontAttributes.Bold : FontAttributes.None,
                        FontFamily = isCurrent ? ThemeHelper.QuizBoldFont : ThemeHelper.QuizFont,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center
                    }
                }, round - 1, 0);
            }
        }
    }
}
