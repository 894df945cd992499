/*
 * Serializable data for the dialogue system: a DialogueData asset holds an ordered array of spoken
 * lines, each with speaker, icon, text, voice clip and typing speed, plus choices whose
 * nextDialogue references another DialogueData asset, so conversations can chain.
 */
using UnityEngine;

namespace Shock.Dialogue
{
    [System.Serializable]
    public class DialogueChoice
    {
        public string choiceText;
        public DialogueData nextDialogue;
    }

    [System.Serializable]
    public class DialogueLine
    {
        public string speakerName;
        public Sprite speakerIcon;
        [TextArea(3, 6)]
        public string text;
        public AudioClip voiceClip;
        public float typingSpeed = 0.03f;
    }

    [CreateAssetMenu(fileName = "NewDialogue", menuName = "Shock/Dialogue Data")]
    public class DialogueData : ScriptableObject
    {
        public DialogueLine[] lines;
        public DialogueChoice[] choices;
    }
}
