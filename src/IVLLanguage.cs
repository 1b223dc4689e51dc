/// <summary>
/// Exposes one language suffix string in three forms, joined by underscore, period or hyphen.
/// </summary>
public interface IVLLanguage
{
    string UnderScoreSuffix { get; }
    string PeriodSuffix { get; }
    string HyphenSuffix { get; }
}
