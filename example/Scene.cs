using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Shock.Abilities;
using Shock.AI;
using Shock.Dialogue;
using Shock.Quests;
using Shock.UI;

namespace Shock.Example
{
    /// <summary>
    /// The example's scene, built in code as the editor scene would hold it: objects, components
    /// with their serialized fields, and the quest and dialogue assets.
    /// </summary>
    public static class Scene
    {
        private static readonly List<GameObject> roots = new List<GameObject>();

        /// <summary>
        /// Scene loading: every root wakes once all of them are set up, then the load methods run.
        /// </summary>
        public static void Load()
        {
            foreach (GameObject root in roots) root.SetActive(true);
            roots.Clear();
            Host.RunLoadMethods(typeof(QuestManager).Assembly);
        }

        /// <summary>
        /// Ground, camera, player, the quest NPC, a sign, the square, the citizens and the
        /// dialogue window, with one quest in Resources that uses every kind of step.
        /// </summary>
        public static void Build()
        {
            QuestData quest = ScriptableObject.CreateInstance<QuestData>();
            quest.name = "FirstSpark";
            quest.questId = "first_spark";
            quest.title = "Первая искра";
            quest.description = "Петя пробует новую силу на городской площади.";
            quest.startOnGameStart = true;

            DialogueData safety = Dialogue("Kolyambus_Safety", null, ("Колямбус", "Не бойся, я буду рядом и всё увижу. Идём!"));
            DialogueData greeting = Dialogue("Kolyambus_Greeting",
                new[] { Choice("Конечно, пошли!", null), Choice("А это не опасно?", safety) },
                ("Колямбус", "Петя! Говорят, ты теперь умеешь метать молнии?"),
                ("Колямбус", "Пойдём на площадь, там и проверим."));
            DialogueData atSquare = Dialogue("Square_Arrival", null, ("Колямбус", "Вот и площадь. Попробуй молнию на прохожих — трёх хватит!"));
            DialogueData praise = Dialogue("Kolyambus_Praise", null, ("Колямбус", "Вот это сила! Ты настоящий супергерой!"));
            DialogueData idle = Dialogue("Kolyambus_Idle", null, ("Колямбус", "Ну что, Петя, как успехи?"));
            DialogueData sign = Dialogue("Signpost_Text", null, ("Указатель", "Городская площадь — прямо."));

            quest.steps = new[]
            {
                new QuestStep { stepId = "talk", objectiveText = "Поговори с Колямбусом", stepType = QuestStepType.TalkToNPC, lockLightningAbility = true },
                new QuestStep { stepId = "square", objectiveText = "Приведи Колямбуса на площадь", stepType = QuestStepType.ReachLocation },
                new QuestStep { stepId = "strike", objectiveText = "Порази молнией 3 цели", stepType = QuestStepType.DestroyTargets, unlockLightningAbility = true, requiredTargetCount = 3 },
                new QuestStep { stepId = "return", objectiveText = "Вернись к Колямбусу", stepType = QuestStepType.TalkToNPC }
            };
            Host.AddResource("Quests/FirstSpark", quest);

            GameObject ground = Root("Ground", new Vector3(0f, -0.5f, 0f));
            ground.AddComponent<BoxCollider>().size = new Vector3(120f, 1f, 120f);

            GameObject cam = Root("Main Camera", new Vector3(0f, 40f, -15f));
            cam.tag = "MainCamera";
            cam.transform.rotation = Quaternion.Euler(60f, 0f, 0f);
            cam.AddComponent<Camera>();

            GameObject player = Root("Player", Vector3.zero);
            player.tag = "Player";
            player.AddComponent<CapsuleCollider>().center = new Vector3(0f, 1f, 0f);
            player.AddComponent<ChainLightning>();

            // The quest NPC and the sign come before the dialogue window, so within a frame their
            // E check runs before the window's own.
            GameObject npc = Root("Колямбус", new Vector3(3f, 0f, 2f));
            npc.AddComponent<CharacterController>().center = new Vector3(0f, 1f, 0f);
            Body(npc, new Color(0.9f, 0.5f, 0.2f));
            npc.AddComponent<Animator>();
            npc.AddComponent<LightningTarget>();
            Add<NPCFollowPlayer>(npc, "questData", quest, "startFollowStepIndex", 1, "stopFollowStepIndex", 2);
            Add<QuestNPCDialogue>(npc, "defaultDialogue", idle, "questDialogues", new List<QuestNPCDialogue.QuestStepDialogue>
            {
                new QuestNPCDialogue.QuestStepDialogue { note = "Greeting", questData = quest, requiredStepIndex = 0, dialogueData = greeting, advanceStepOnComplete = true },
                new QuestNPCDialogue.QuestStepDialogue { note = "Praise", questData = quest, requiredStepIndex = 3, dialogueData = praise, advanceStepOnComplete = true }
            });
            Child("Prompt", npc.transform).AddComponent<InteractionPromptUI>();

            GameObject signpost = Root("Signpost", new Vector3(-5f, 0f, 3f));
            Add<DialogueTrigger>(signpost, "dialogueData", sign);
            Child("Prompt", signpost.transform).AddComponent<InteractionPromptUI>();

            GameObject square = Root("Square", new Vector3(0f, 0f, 14f));
            BoxCollider zone = square.AddComponent<BoxCollider>();
            zone.isTrigger = true;
            zone.center = new Vector3(0f, 1.5f, 0f);
            zone.size = new Vector3(8f, 3f, 8f);
            Add<QuestTrigger>(square, "questData", quest, "requiredStepIndex", 1, "dialogueToPlay", atSquare);

            GameObject citizens = Root("Citizens", new Vector3(0f, 0f, 24f));
            Body(Child("CitizenA", citizens.transform), new Color(0.3f, 0.6f, 0.9f));
            Body(Child("CitizenB", citizens.transform), new Color(0.4f, 0.8f, 0.4f));
            citizens.AddComponent<CitizenSpawner>();

            DialogueCanvas();
        }

        public static void DialogueCanvas()
        {
            GameObject canvas = Root("DialogueCanvas", Vector3.zero);
            canvas.AddComponent<Canvas>();
            GameObject panel = Child("DialoguePanel", canvas.transform);
            ScrollRect scroll = panel.AddComponent<ScrollRect>();
            Transform content = Child("Content", panel.transform).transform;
            GameObject choices = Child("ChoicesPanel", panel.transform);
            GameObject indicator = Child("ContinueIndicator", panel.transform);
            indicator.AddComponent<TextMeshProUGUI>().text = "▼";

            GameObject button = Child("ChoiceButtonPrefab", canvas.transform);
            button.SetActive(false);
            button.AddComponent<Image>();
            Button buttonPrefab = button.AddComponent<Button>();
            Child("Text", button.transform).AddComponent<TextMeshProUGUI>();

            Add<DialogueUI>(canvas,
                "dialoguePanel", panel, "historyScrollRect", scroll, "historyContentContainer", content,
                "npcMessagePrefab", Card("NpcMessagePrefab", canvas.transform), "playerMessagePrefab", Card("PlayerMessagePrefab", canvas.transform),
                "continueIndicator", indicator, "choicesPanel", choices, "choiceButtonPrefab", buttonPrefab, "choiceButtonContainer", choices.transform);
        }

        /// <summary>
        /// A message card prefab: kept inactive, as a prefab asset is not in the scene.
        /// </summary>
        private static GameObject Card(string name, Transform parent)
        {
            GameObject card = Child(name, parent);
            card.SetActive(false);
            card.AddComponent<Image>();
            Child("SpeakerNameText", card.transform).AddComponent<TextMeshProUGUI>();
            Child("SpeakerIcon", card.transform).AddComponent<Image>();
            Child("MessageText", card.transform).AddComponent<TextMeshProUGUI>().text = "Message";
            return card;
        }

        /// <summary>
        /// A root object; it stays inactive until the whole scene is built.
        /// </summary>
        public static GameObject Root(string name, Vector3 position)
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            go.transform.position = position;
            roots.Add(go);
            return go;
        }

        public static GameObject Child(string name, Transform parent)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            return go;
        }

        /// <summary>
        /// Placeholder art: a plain coloured mesh.
        /// </summary>
        public static GameObject Body(GameObject go, Color color)
        {
            go.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Standard")) { color = color };
            return go;
        }

        /// <summary>
        /// Adds a component and sets its serialized fields, as the scene file would.
        /// </summary>
        public static T Add<T>(GameObject go, params object[] fieldsAndValues) where T : Component
        {
            T component = go.AddComponent<T>();
            for (int i = 0; i < fieldsAndValues.Length; i += 2)
            {
                typeof(T).GetField((string)fieldsAndValues[i], BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(component, fieldsAndValues[i + 1]);
            }
            return component;
        }

        public static DialogueChoice Choice(string text, DialogueData next) => new DialogueChoice { choiceText = text, nextDialogue = next };

        public static DialogueData Dialogue(string name, DialogueChoice[] choices, params (string speaker, string text)[] lines)
        {
            DialogueData data = ScriptableObject.CreateInstance<DialogueData>();
            data.name = name;
            data.lines = lines.Select(l => new DialogueLine { speakerName = l.speaker, text = l.text }).ToArray();
            data.choices = choices;
            return data;
        }
    }
}
