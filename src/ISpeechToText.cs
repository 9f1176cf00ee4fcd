/// <summary>
/// Speech-to-text service; App looks it up through DependencyService and the Android
/// implementation is SpeechToTextImplementation.
/// </summary>
public interface ISpeechToText
{
    Task<string> StartSpeechToTextAsync(System.Globalization.CultureInfo culture);
}
