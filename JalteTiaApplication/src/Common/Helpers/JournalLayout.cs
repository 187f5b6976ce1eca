/*
 * Splits a journal into the lines before its last non-blank line and a tail that starts at that
 * line.
 */
namespace JalteTia.Application.Common.Helpers;

public readonly record struct JournalQrSplit(string Head, string Tail);

public static class JournalLayout
{
    public static JournalQrSplit SplitAtMarker(string journal)
    {
        if (string.IsNullOrWhiteSpace(journal))
            return new JournalQrSplit(journal ?? string.Empty, string.Empty);

        // Endings are normalized so splitting on '\n' alone works; head and tail are rejoined with
        // '\n', so '\r\n' endings are not kept.
        var lines = journal.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
        var markerLine = -1;
        for (var i = lines.Length - 1; i >= 0; i--)
        {
            if (string.IsNullOrWhiteSpace(lines[i])) continue;
            markerLine = i;
            break;
        }

        // If the last non-blank line is the first line, the whole journal is the head and the tail
        // is empty. For "A\nB\n\n", markerLine is 1, head is "A" and tail is "B\n\n".
        if (markerLine <= 0)
            return new JournalQrSplit(journal, string.Empty);

        var head = string.Join("\n", lines[..markerLine]);
        var tail = string.Join("\n", lines[markerLine..]);

        return new JournalQrSplit(head, tail);
    }
}
