using System;
using UnityEngine;
using Shock.Dialogue;

namespace Shock.Quests
{
    /// <summary>
    /// Serializable Quest Data blueprint. Can be assembled as a ScriptableObject asset inside the Unity Editor.
    /// Supports step sequences and starting automatically with the game.
    /// </summary>
    [CreateAssetMenu(fileName = "NewQuestData", menuName = "Shock/Quest Data")]
    public class QuestData : ScriptableObject
    {
        [Header("General Info")]
        public string questId;
        public string title;
        [TextArea(2, 5)]
        public string description;

        [Header("Sequence of Steps")]
        public QuestStep[] steps;

        [Header("Auto Start")]
        public bool startOnGameStart = false;
    }
}
