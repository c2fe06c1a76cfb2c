/*
 * Parses a version against one anchored pattern and orders two versions by Semantic Versioning
 * precedence. Numbers stay digit strings and are compared by length and then by characters, and
 * build metadata is kept only in the text that ToString returns.
 */
using System.Text.RegularExpressions;

namespace Ixvidor.Updater.Manifest.Internal;

/// <summary>
/// A MAJOR.MINOR.PATCH[-PRERELEASE][+BUILD] version, ordered by Semantic Versioning 2.0
/// precedence.
/// </summary>
internal sealed partial class SemanticVersionValue : IComparable<SemanticVersionValue>
{
    private readonly string _text;
    /// <summary>
    /// Always three entries, major, minor and patch, as digit strings without leading zeros.
    /// </summary>
    private readonly string[] _numbers;
    private readonly string[] _preRelease;

    private SemanticVersionValue(string text, string[] numbers, string[] preRelease)
    {
        _text = text;
        _numbers = numbers;
        _preRelease = preRelease;
    }

    internal static SemanticVersionValue Parse(string text)
    {
        var match = VersionPattern().Match(text);
        if (!match.Success)
        {
            throw new UpdaterException($"'{text}' is not a semantic version.");
        }

        // Group 4 is the pre-release part; build metadata is matched but not captured, so
        // 1.0.0-rc+a and 1.0.0-rc+b compare equal.
        var preRelease = match.Groups[4].Success ? match.Groups[4].Value.Split('.') : [];
        return new SemanticVersionValue(
            text,
            [match.Groups[1].Value, match.Groups[2].Value, match.Groups[3].Value],
            preRelease);
    }

    public int CompareTo(SemanticVersionValue? other)
    {
        if (other is null)
        {
            // Any version ranks above null.
            return 1;
        }

        for (var i = 0; i < _numbers.Length; i++)
        {
            var result = CompareNumbers(_numbers[i], other._numbers[i]);
            if (result != 0)
            {
                return result;
            }
        }

        // A pre-release ranks below its release, so the version without one is the higher.
        if (_preRelease.Length == 0 || other._preRelease.Length == 0)
        {
            // For 1.0.0-alpha against 1.0.0 this is 0 compared with 1, giving -1; with neither
            // having a pre-release it gives 0.
            return other._preRelease.Length.CompareTo(_preRelease.Length);
        }

        for (var i = 0; i < Math.Min(_preRelease.Length, other._preRelease.Length); i++)
        {
            var left = _preRelease[i];
            var right = other._preRelease[i];
            var leftNumeric = left.All(char.IsAsciiDigit);
            var rightNumeric = right.All(char.IsAsciiDigit);
            // Numeric identifiers compare numerically and rank below alphanumeric ones.
            var result = leftNumeric && rightNumeric ? CompareNumbers(left, right)
                : leftNumeric != rightNumeric ? (leftNumeric ? -1 : 1)
                : string.CompareOrdinal(left, right);
            if (result != 0)
            {
                return result;
            }
        }

        // When every shared identifier is equal, more identifiers rank higher, so 1.0.0-alpha is
        // below 1.0.0-alpha.1.
        return _preRelease.Length.CompareTo(other._preRelease.Length);
    }

    public override string ToString() => _text;

    // The pattern forbids leading zeros, so the longer digit string is the larger number and no
    // value can overflow.
    private static int CompareNumbers(string left, string right)
    {
        // For 9 against 10 the lengths 1 and 2 decide, giving -1; equal lengths compare character
        // by character.
        return left.Length != right.Length
            ? left.Length.CompareTo(right.Length)
            : string.CompareOrdinal(left, right);
    }

    /// <summary>
    /// A pre-release identifier is either a number without leading zeros or a string with at least
    /// one letter or hyphen, so none is empty.
    /// </summary>
    [GeneratedRegex(
        @"^(0|[1-9][0-9]*)\.(0|[1-9][0-9]*)\.(0|[1-9][0-9]*)"
        + @"(?:-((?:0|[1-9][0-9]*|[0-9]*[A-Za-z-][0-9A-Za-z-]*)(?:\.(?:0|[1-9][0-9]*|[0-9]*[A-Za-z-][0-9A-Za-z-]*))*))?"
        + @"(?:\+[0-9A-Za-z-]+(?:\.[0-9A-Za-z-]+)*)?\z")]
    private static partial Regex VersionPattern();
}
