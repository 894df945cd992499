/*
 * Tests how targets react to a strike. A target flashes and grows 5%, then returns to normal, and
 * raises OnTargetHit. A citizen also shows a speech card, while a plain target shows none and an
 * inactive one ignores strikes. The last test drives NPCShockSpeechUI directly: the card's fade-in
 * while rising, facing the camera, the hold and the fade-out.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Xunit;
using Shock.Abilities;
using Shock.AI;
using Shock.Example;
using Shock.UI;

namespace Shock.Tests
{
    public class ReactionTests : GameTest
    {
        /// <summary>
        /// Body colour given to every target; the flash must restore it exactly.
        /// </summary>
        private static readonly Color Blue = new Color(0.3f, 0.6f, 0.9f);
        private static readonly Color Shock = new Color(0.4f, 0.8f, 1f, 1f);

        /// <summary>
        /// Lines the card may show. Checking membership avoids depending on which one is picked.
        /// </summary>
        private static readonly string[] Phrases =
        {
            "Ааааа! Меня ударило током!", "Ой-ой-ой! Это что, молния?!", "Ай! За что?! Я просто гулял!",
            "Щиплет! Ты кто такой вообще?!", "Ааа! Опять разряд?!", "Черт! Волосы дыбом встали!", "Эй! Ты с ума сошел?!",
            "Ой, мамочки! Настоящее электричество!", "Ничего себе у тебя фокусы!", "А-а-а-а! Зато не усну теперь!"
        };

        private static LightningTarget Target(string name, Vector3 position, bool citizen)
        {
            GameObject go = Scene.Body(Scene.Root(name, position), Blue);
            // Only citizens get CitizenWanderAI; the crate must end up with no speech component.
            if (citizen) go.AddComponent<CitizenWanderAI>();
            return go.AddComponent<LightningTarget>();
        }

        private static void Camera()
        {
            GameObject cam = Scene.Root("Main Camera", new Vector3(0f, 20f, -10f));
            cam.tag = "MainCamera";
            cam.transform.rotation = Quaternion.Euler(60f, 0f, 0f);
            cam.AddComponent<Camera>();
        }

        [Fact]
        public void StruckCitizen_FlashesAndGrowsThenRestores_RaisesHitOnce_AndSpeaks()
        {
            Camera();
            LightningTarget citizen = Target("Citizen", Vector3.zero, true);
            LightningTarget crate = Target("Crate", new Vector3(5f, 0f, 0f), false);
            Scene.Load();
            List<LightningTarget> hits = new List<LightningTarget>();
            LightningTarget.OnTargetHit += hits.Add;
            Material material = citizen.GetComponent<Renderer>().material;

            citizen.OnStruckByLightning(Vector3.up);
            // Colour and scale change at once, with no frame stepped.
            Assert.Equal(Shock, material.color);
            Assert.Equal(Vector3.one * 1.05f, citizen.transform.localScale);
            Assert.Contains(citizen.GetComponentInChildren<TextMeshProUGUI>().text, Phrases);
            // By 0.35 s the colour and scale are back to the originals.
            Run(0.35f);
            Assert.Equal(Blue, material.color);
            Assert.Equal(Vector3.one, citizen.transform.localScale);

            citizen.OnStruckByLightning(Vector3.up);
            crate.OnStruckByLightning(Vector3.up);
            // The citizen was struck twice since the subscription, yet the test expects it in the
            // list once.
            Assert.Equal(new[] { citizen, crate }, hits);
            Assert.Null(crate.GetComponent<NPCShockSpeechUI>());
        }

        [Fact]
        public void StrikeDuringTheFlash_LeavesNoLastingGrowth_AndAHiddenTargetIgnoresStrikes()
        {
            LightningTarget target = Target("Target", Vector3.zero, false);
            LightningTarget hidden = Target("Hidden", new Vector3(5f, 0f, 0f), false);
            Scene.Load();
            // Deactivated after load, so its strike must raise nothing.
            hidden.gameObject.SetActive(false);
            List<LightningTarget> hits = new List<LightningTarget>();
            LightningTarget.OnTargetHit += hits.Add;

            target.OnStruckByLightning(Vector3.up);
            Run(0.1f);
            // A second strike 0.1 s into the flash must not leave any growth once the effects end.
            target.OnStruckByLightning(Vector3.up);
            hidden.OnStruckByLightning(Vector3.up);
            Run(0.5f);
            Assert.Equal(Vector3.one, target.transform.localScale);
            Assert.Equal(new[] { target }, hits);
        }

        [Fact]
        public void ShockSpeech_CardAboveTheHead_FadesInRising_FacesTheCamera_HoldsThenFadesOut()
        {
            Camera();
            GameObject npc = Scene.Root("Npc", Vector3.zero);
            NPCShockSpeechUI speech = npc.AddComponent<NPCShockSpeechUI>();
            Scene.Load();
            Run(0.1f);

            // Creates the card as a child named ShockSpeechCanvas, looked up below.
            speech.TriggerShockSpeech();
            Transform card = npc.transform.Find("ShockSpeechCanvas");
            CanvasGroup group = card.GetComponent<CanvasGroup>();
            Assert.Contains(card.GetComponentInChildren<TextMeshProUGUI>().text, Phrases);
            Run(0.1f);
            // 0.1 s in, the card is mid fade-in, with alpha 0.3 to 0.7, and still rising at y 1.64
            // to 1.7.
            Assert.InRange(group.alpha, 0.3f, 0.7f);
            Assert.InRange(card.localPosition.y, 1.64f, 1.7f);
            // Rotation equals the camera's exactly, so the card faces it.
            Assert.Equal(GameObject.Find("Main Camera").transform.rotation, card.rotation);

            // Timeline from the trigger: opaque at 0.3 s and still at 2.6 s, partly faded at 3.0
            // s, fully gone at 3.3 s.
            Run(0.2f);
            Assert.Equal(1f, group.alpha);
            Run(2.3f);
            Assert.Equal(1f, group.alpha);
            Run(0.4f);
            Assert.InRange(group.alpha, 0.01f, 0.99f);
            Run(0.3f);
            Assert.Equal(0f, group.alpha);
        }
    }
}
