using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Speech;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;


/// <summary>
/// Listener for speech-to-text
/// </summary>
public class SpeechRecognitionListener : Java.Lang.Object, IRecognitionListener
{
    /// <summary>
    /// Receives the candidate texts, best match first; left null, results and errors are dropped
    /// and the task never completes.
    /// </summary>
    public Action<IList<string>> OnResult { get; set; }

    public void OnReadyForSpeech(Bundle @params)
    {
    }

    public void OnBeginningOfSpeech()
    {
    }

    public void OnRmsChanged(float rmsdB)
    {
    }

    public void OnBufferReceived(byte[] buffer)
    {
    }

    public void OnEndOfSpeech()
    {
    }

    /// <summary>
    /// Any recognizer error resolves the caller's task with an empty string instead of faulting it,
    /// so callers treat failure and silence alike.
    /// </summary>
    public void OnError([GeneratedEnum] SpeechRecognizerError error)
    {
        // Handle errors, invoke action with an empty result
        OnResult?.Invoke(new List<string>() { String.Empty });
    }

    public void OnResults(Bundle results)
    {
        // Retrieve the list of speech recognition results
        var matches = results.GetStringArrayList("results_recognition");
        // The callback indexes the list, so a null matches list would throw there rather than
        // yield an empty text.
        OnResult?.Invoke(matches);
    }

    public void OnPartialResults(Bundle partialResults)
    {
    }

    public void OnEvent(int eventType, Bundle @params)
    {
    }
}

/// <summary>
/// Service for speech-to-text
/// </summary>
public class SpeechToTextImplementation : ISpeechToText
{
    /// <summary>
    /// Use Android speech-to-text
    /// </summary>
    /// <param name="culture">Language</param>
    public Task<string> StartSpeechToTextAsync(System.Globalization.CultureInfo culture)
    {
        // Create a TaskCompletionSource to manage the asynchronous operation
        TaskCompletionSource<string> tcs = new TaskCompletionSource<string>();

        // Create speech recognition intent
        Intent voiceIntent = new Intent(RecognizerIntent.ActionRecognizeSpeech);
        voiceIntent.PutExtra(RecognizerIntent.ExtraLanguageModel, RecognizerIntent.LanguageModelFreeForm);
        // culture.Name gives a tag such as "en-US"; the invariant culture gives an empty name.
        voiceIntent.PutExtra(RecognizerIntent.ExtraLanguage, culture.Name);

        // Create an Android speech recognizer
        SpeechRecognizer recognizer = SpeechRecognizer.CreateSpeechRecognizer(Android.App.Application.Context);

        // Create a custom recognition listener to handle speech recognition events
        SpeechRecognitionListener listener = new SpeechRecognitionListener
        {
            // Set the action to be performed when the speech recognition result is available
            OnResult = results =>
            {
                // Set the TaskCompletionSource result to the first recognized speech text or empty string
                tcs.TrySetResult(results.Count > 0 ? results[0] : String.Empty);
            }
        };

        // Set the recognition listener for the speech recognizer
        recognizer.SetRecognitionListener(listener);
        // The listener resolves the task on the first result or error; TrySetResult ignores any
        // later callback, so the returned task completes once and only once.
        recognizer.StartListening(voiceIntent);

        // Return the task from the TaskCompletionSource
        return tcs.Task;
    }
}
