// Stand-in for the Meta Voice SDK's TTSSpeaker: there is no speech service here, so Speak logs what it would say.
namespace Meta.WitAi.TTS.Utilities
{
    public class TTSSpeaker : UnityEngine.MonoBehaviour
    {
        public void Speak(string textToSpeak) => UnityEngine.Debug.Log("TTSSpeaker says: " + textToSpeak);
    }
}
