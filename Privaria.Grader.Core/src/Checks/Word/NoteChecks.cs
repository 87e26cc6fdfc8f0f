/*
 * Grades Word exam tasks about footnotes and endnotes. WordNotes.Referenced reads note bodies from
 * the parts the document links through its footnote and endnote relationships. It then walks every
 * paragraph for reference elements, so a note counts only where the body text actually references
 * it. NoteInsertedCheck narrows those notes to one paragraph and kind, then tests position and
 * text. NotesConvertedCheck compares kinds in the answer and, when a start document exists, checks
 * that every source note survives as the target kind.
 */
using System.Xml.Linq;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;
using Privaria.Grader.Core.Matching;

namespace Privaria.Grader.Core.Checks.Word;

internal static class WordNotes
{
    public static IReadOnlyList<WordNote> Referenced(WordDocumentView view)
    {
        // Keyed by kind and id because footnote and endnote ids are separate ranges, and a
        // repeated id in one part overwrites the earlier body.
        var bodies = new Dictionary<(NoteKind, string), string>();
        // Phải lấy nội dung theo relationship của document; ghi chú có thể đến từ template.
        foreach ((var kind, string type, string element) in new[] {
            (NoteKind.Footnote, WordNames.FootnotesRelationship, "footnote"),
            (NoteKind.Endnote, WordNames.EndnotesRelationship, "endnote")})
        foreach (var note in view.ReadRelated(type)?.Root?.Elements(WordNames.W + element) ?? [])
            if (WordNames.WAttr(note, "id") is { } id)
                bodies[(kind, id)] = TextMatcher.Normalize(WordText.Of(note));

        // One entry per reference in paragraph order. A reference whose id has no body gets empty
        // text, and a reference without an id gets the id "".
        var notes = new List<WordNote>();
        foreach (var paragraph in view.Paragraphs)
        foreach (var reference in WordFields.Walk(paragraph.Element)
            .Where(e => e.Name == WordNames.W + "footnoteReference" || e.Name == WordNames.W + "endnoteReference"))
        {
            // The filter lets through only the two reference names, so anything not a footnote
            // reference is an endnote reference.
            var kind = reference.Name.LocalName == "footnoteReference" ? NoteKind.Footnote : NoteKind.Endnote;
            var id = WordNames.WAttr(reference, "id") ?? "";
            notes.Add(new WordNote(kind, id, bodies.GetValueOrDefault((kind, id), ""), reference, paragraph));
        }
        return notes;
    }

    /// <summary>
    /// Any kind other than Footnote is named "endnote".
    /// </summary>
    public static string Name(NoteKind kind) => kind == NoteKind.Footnote ? "footnote" : "endnote";
}

[Check(ExamApp.Word, "note_inserted")]
public sealed class NoteInsertedCheck : WordCheck<NoteInsertedParameters>
{
    internal override CheckResult Grade(WordCheckContext context, NoteInsertedParameters parameters)
    {
        var view = context.Document;
        var paragraph = WordLocate.Paragraph(view, parameters.Paragraph);
        var type = WordNotes.Name(parameters.Kind);
        var candidates = WordNotes.Referenced(view)
            .Where(n => n.Kind == parameters.Kind && n.Paragraph == paragraph).ToList();
        // Fails at once when the located paragraph holds no reference of the requested kind.
        if (candidates.Count == 0)
            return CheckResult.Fail($"Chưa có {type} trong đoạn \"{SectionBreakAtCheck.Short(paragraph.Text)}\".",
                parameters.Text, "không có");

        foreach (var note in candidates)
        {
            // Position helpers compare against the enclosing run rather than the bare reference
            // element, falling back to the element itself when it has no parent.
            var reference = note.Reference.Parent ?? note.Reference;
            // End requires no text after the reference run. After requires the normalized text
            // before it to end with the normalized anchor, ignoring case, so preceding text "Hà
            // Nội" satisfies anchor "hà nội". Any other position accepts every candidate.
            var placed = parameters.Position switch
            {
                NotePosition.End => WordFields.TextAfter(paragraph, reference).Length == 0,
                NotePosition.After => TextMatcher.Normalize(TextBefore(paragraph, reference))
                    .EndsWith(TextMatcher.Normalize(parameters.Anchor!), StringComparison.OrdinalIgnoreCase),
                _ => true,
            };
            // Passes on the first candidate that is both placed and textually matching.
            if (placed && TextMatcher.Matches(parameters.Text, note.Text, parameters))
                return CheckResult.Pass("Đã chèn " + type + " đúng.", parameters.Text, note.Text);
        }
        // The failure shows every candidate's text, joined by " | ".
        return CheckResult.Fail(type + " trong đoạn chưa đúng nội dung hoặc vị trí.", parameters.Text,
            string.Join(" | ", candidates.Select(n => n.Text)));
    }

    /// <summary>
    /// Concatenates the text of w:r runs walked before the given run, stopping when the run is
    /// reached.
    /// </summary>
    private static string TextBefore(WordParagraph paragraph, XElement run) =>
        string.Concat(WordFields.Walk(paragraph.Element).TakeWhile(e => e != run)
            .Where(e => e.Name == WordNames.W + "r").Select(WordText.Of));
}

[Check(ExamApp.Word, "notes_converted")]
public sealed class NotesConvertedCheck : WordCheck<NotesConvertedParameters>
{
    internal override CheckResult Grade(WordCheckContext context, NotesConvertedParameters parameters)
    {
        // The source kind is the opposite of the requested target kind.
        var converted = parameters.To == NoteKind.Footnote ? NoteKind.Endnote : NoteKind.Footnote;
        var notes = WordNotes.Referenced(context.Document);
        var expected = WordNotes.Name(converted) + " → " + WordNotes.Name(parameters.To);
        // Summary such as "2 footnote, 0 endnote".
        var actual = $"{notes.Count(n => n.Kind == NoteKind.Footnote)} footnote, {notes.Count(n => n.Kind == NoteKind.Endnote)} endnote";

        // With a text given, only that note is judged: it must appear as the target kind and no
        // longer as the source kind.
        if (parameters.Text is { } text)
        {
            var inTarget = notes.Any(n => n.Kind == parameters.To && WordLocate.StartsWith(n.Text, text));
            var inSource = notes.Any(n => n.Kind == converted && WordLocate.StartsWith(n.Text, text));
            return CheckResult.From(inTarget && !inSource,
                $"Ghi chú \"{text}\" đã là {WordNotes.Name(parameters.To)}.",
                $"Ghi chú \"{text}\" chưa chuyển thành {WordNotes.Name(parameters.To)}.", expected, actual);
        }

        // Without a text, any remaining note of the source kind fails the task.
        var remaining = notes.Count(n => n.Kind == converted);
        if (remaining > 0)
            return CheckResult.Fail($"Vẫn còn {remaining} {WordNotes.Name(converted)}.", expected, actual);
        // Tài liệu gốc phải có ghi chú để bị chuyển.
        if (context.HasStart)
        {
            // A start document lacking source notes is treated as a broken exam, raising an error
            // instead of a grade.
            var sources = WordNotes.Referenced(context.Start).Where(n => n.Kind == converted).ToList();
            if (sources.Count == 0)
                throw new CheckErrorException("Tệp đề gốc không có " + WordNotes.Name(converted) + " nào để chuyển.");
            // Each source note's text must match some target-kind note in the answer, and the
            // first unmatched one is reported.
            if (sources.FirstOrDefault(source => !notes.Any(n => n.Kind == parameters.To && WordLocate.Same(source.Text, n.Text))) is { } lost)
                return CheckResult.Fail("Không thấy ghi chú \"" + SectionBreakAtCheck.Short(lost.Text) + "\" sau khi chuyển.", expected, actual);
        }
        return CheckResult.Pass($"Đã chuyển mọi {WordNotes.Name(converted)} thành {WordNotes.Name(parameters.To)}.",
            expected, actual);
    }
}
