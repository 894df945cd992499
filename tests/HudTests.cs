/*
 * Checks the quest card that is drawn as immediate-mode labels. The card is absent while the intro
 * plays and shows the title and the current objective after it. It hides while a dialogue is open
 * and switches to a completed title with a closing line. Labels are recorded per frame, so every
 * change is read after one Host.Step.
 */
using UnityEngine;
using Xunit;
using Shock.Dialogue;
using Shock.Example;

namespace Shock.Tests
{
    public class HudTests : GameTest
    {
        [Fact]
        public void Hud_ShowsTheQuestCard_HiddenDuringIntroAndDialogue_ThenTheCompletion()
        {
            Scene.Build();
            Scene.Load();
            Run(0.5f);
            Assert.DoesNotContain("★  Первая искра", Labels());

            SkipIntro();
            Assert.Contains("★  Первая искра", Labels());
            Assert.Contains("•  Поговори с Колямбусом", Labels());

            // Advancing to step 1 must change the objective line on the next frame.
            Quests.AdvanceQuestStep("first_spark");
            Host.Step(Frame);
            Assert.Contains("•  Приведи Колямбуса на площадь", Labels());

            DialogueUI.Instance.StartDialogue(Scene.Dialogue("Hello", null, ("Колямбус", "Привет")));
            Host.Step(Frame);
            Assert.DoesNotContain("★  Первая искра", Labels());
            DialogueUI.Instance.EndDialogue();
            Host.Step(Frame);
            Assert.Contains("★  Первая искра", Labels());

            // Completing the quest must change the title and objective on the next drawn frame.
            Quests.CompleteQuest("first_spark");
            Host.Step(Frame);
            Assert.Contains("★  [Завершено] Первая искра", Labels());
            Assert.Contains("•  Все задачи выполнены!", Labels());
        }
    }
}
