/*
 * Drives a logged-in phone through a three-question assessment by tapping on-screen text. It
 * answers two of the three correctly, then checks the score line, the per-question review and the
 * way back to the dashboard. Each Do call returns the screen text that follows the action.
 */
using Xunit;

namespace WelvaNia.Tests
{
    public class SurveyTests
    {
        [Fact]
        public void TwoRightAnswersOfThreeScoreSixtySixAndTheReviewShowsTheRightOne()
        {
            var phone = Host.LoggedIn("P001", "pass123");
            Assert.Contains("Know about Obritia Mixers | 3 Questions", phone.Do("tap Assesment"));
            Assert.Contains("1/3", phone.Do("tap \"Know about Obritia Mixers\""));
            // The button stays disabled until an answer is picked.
            Assert.Contains("<Next> (disabled)", phone.Screen());
            Assert.Contains("750 W | [image icon_check.png]", phone.Do("tap \"750 W\""));
            Assert.Contains("2/3", phone.Do("tap Next"));
            phone.Do("tap 2"); // the second answer, "3"
            // On the last question Next becomes Finish, which is also disabled until an answer is
            // picked.
            Assert.Contains("<Finish> (disabled)", phone.Do("tap Next"));
            // This is the wrong answer, as the review below shows.
            phone.Do("tap \"1 year\"");
            var result = phone.Do("tap Finish");
            // 2 of 3 is 66.7%, shown as 66, so the percentage is truncated rather than rounded.
            Assert.Contains("Your Result is 2/3 (66%)", result);
            Assert.Contains("<Review>", result);
            var review = phone.Do("tap Review");
            Assert.Contains("What is the warranty on the motor? | Your Answer : 1 year | Correct Answer : 5 years", review);
            Assert.Contains("How many jars come with the JM500? | Your Answer : 3 | Correct Answer : 3", review);
            // Back leaves the review for the result screen, which is where Home is tapped.
            phone.Do("back");
            Assert.StartsWith("=== Dashboard ===", phone.Do("tap Home"));
        }
    }
}
