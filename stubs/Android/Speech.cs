// Stand-in for Mono.Android's Android.Speech (not available here): recognition results come from a queue the host fills.
using System.Collections.Concurrent;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace Android.Speech
{
    public interface IRecognitionListener
    {
        void OnError([GeneratedEnum] SpeechRecognizerError error);
        void OnResults(Bundle results);
    }

    public enum SpeechRecognizerError { NoMatch = 7 }

    public static class RecognizerIntent
    {
        public const string ActionRecognizeSpeech = "android.speech.action.RECOGNIZE_SPEECH";
        public const string ExtraLanguage = "android.speech.extra.LANGUAGE";
        public const string ExtraLanguageModel = "android.speech.extra.LANGUAGE_MODEL";
        public const string LanguageModelFreeForm = "free_form";
    }

    public sealed class SpeechRecognizer : Java.Lang.Object
    {
        public const string ResultsRecognition = "results_recognition";

        // Host hook: what the user says next, one entry per StartListening.
        public static ConcurrentQueue<string> PendingResults { get; } = new();

        IRecognitionListener listener;
        SpeechRecognizer() { }
        public static SpeechRecognizer CreateSpeechRecognizer(Context context) => new();
        public void SetRecognitionListener(IRecognitionListener listener) => this.listener = listener;

        /// <summary>
        /// StartListening answers at once, on the caller's thread, from the queue, and reports
        /// NoMatch when the queue is empty. Android's recognizer records audio and calls the
        /// listener later on the main thread.
        /// </summary>
        public void StartListening(Intent recognizerIntent)
        {
            if (PendingResults.TryDequeue(out string text))
            {
                var results = new Bundle();
                results.PutStringArrayList(ResultsRecognition, new List<string> { text });
                listener?.OnResults(results);
            }
            else listener?.OnError(SpeechRecognizerError.NoMatch);
        }
    }
}
