// Plays the add-in over the Word stand-in: loads FILE, one paragraph a line, and prints what the
// component layer gives back.
using System;
using System.IO;
using checker_wps_addin.Component;
using Microsoft.Office.Interop.Word;

if (args.Length == 0 || !File.Exists(args[0]))
{
    Console.Error.WriteLine("usage: dotnet run --project example -- FILE");
    return 1;
}
Document document = new Document(string.Join("\r", File.ReadAllLines(args[0])) + "\r");
ComponentUtil.disableOfficeCheck(document);
CheckerDataCenter center = new CheckerDataCenter();
// The per-paragraph limit is raised to int.MaxValue; the tests show a limit of 20 keeping a
// 20-character paragraph out of the queue.
center.setCheckEachLimit(int.MaxValue);
foreach (Paragraph paragraph in ComponentUtil.getPararaphs(ComponentUtil.getFirstParagraph(document), int.MaxValue))
{
    center.addParagraph(paragraph);
}
center.setInitStatus(true);
Console.WriteLine("Paragraphs (index, client ID, start, end, hash, checked):");
center.printList();

bool isEmpty = false;
// Batch 1 is always printed, since isEmpty starts false, and the loop stops after the batch that
// reports isEmpty true.
for (int batch = 1; !isEmpty; batch++)
{
    Console.WriteLine("Batch " + batch + " (client ID, start, end, text):");
    foreach (ParagraphItem item in center.getReadyToCheck(out isEmpty))
    {
        Console.WriteLine("  " + item.clientParagraphId + " " + item.paragraphStartIndex + " " + item.paragraphEndIndex + " " + item.content);
    }
}

Window window = document.ActiveWindow;
IntPtr documentWin = new IntPtr(window.Hwnd);
// The same handle and Window feed both calls: getVisibleParagraphs lists paragraphs from the
// position this returns.
int position = center.getVisiblePosition(documentWin, window);
Console.WriteLine("Visible position: " + position);
Console.WriteLine("Paragraphs on screen (start, text):");
foreach (Paragraph paragraph in ComponentUtil.getVisibleParagraphs(documentWin, document, position))
{
    // TrimEnd drops the paragraph mark so each paragraph prints on one line.
    Console.WriteLine("  " + paragraph.Range.Start + " " + paragraph.Range.Text.TrimEnd('\r'));
}
return 0;
