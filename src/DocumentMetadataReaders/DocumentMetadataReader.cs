/*
 * Reads a document's author, page count, character count, subject and details through Jam.Shell's
 * ShellBrowser and returns them as display strings in a cMetadataDocument. IsSupportedFormat lets
 * a caller check an extension first. ReadDocumentMetadata then opens the path, reads five columns
 * from one property set, and adds unit labels and a subject prefix only to values that are not
 * blank.
 */
using System;
using OneCommander;

namespace DocumentMetadataReaders
{
  internal static class DocumentMetadataReader
  {
    /// <summary>
    /// The extensions as the file list gives them: lower case, without the dot.
    /// </summary>
    static string[] documentExtensions = new string[] { "doc", "docx", "pdf", "rtf" };

    //--------------------------------------------------------------------------

    public static bool IsSupportedFormat(string pFileExtension)
    {
      // The match is exact and case sensitive, so "docx" matches but "DOCX" and ".docx" do not; a
      // null extension returns false.
      if (Array.IndexOf(documentExtensions, pFileExtension) > -1)
      {
        return true;
      }

      return false;
    }

    public static cMetadataDocument ReadDocumentMetadata(string pPath)
    {
      // Details stays "" when no subject is found, so the returned object holds text there rather
      // than null.
      cMetadataDocument AMetadataDocument = new cMetadataDocument
      {
        Author = "",
        Characters = "",
        Details = ""
      };

      // Declared outside the try so the values can be formatted below, after the shell browser has
      // been disposed.
      string details, subject;

      try
      {
        using (var shellBrowser = new Jam.Shell.ShellBrowser(pPath))
        {
          AMetadataDocument.Author = shellBrowser.GetColumnText(new Jam.Shell.SHCOLUMNID(new System.Guid("{F29F85E0-4FF9-1068-AB91-08002B27B3D9}"), 8), false);
          AMetadataDocument.Pages = shellBrowser.GetColumnText(new Jam.Shell.SHCOLUMNID(new System.Guid("{F29F85E0-4FF9-1068-AB91-08002B27B3D9}"), 14), false);
          AMetadataDocument.Characters = shellBrowser.GetColumnText(new Jam.Shell.SHCOLUMNID(new System.Guid("{F29F85E0-4FF9-1068-AB91-08002B27B3D9}"), 16), false);
          details = shellBrowser.GetColumnText(new Jam.Shell.SHCOLUMNID(new System.Guid("{F29F85E0-4FF9-1068-AB91-08002B27B3D9}"), 10), false);
          subject = shellBrowser.GetColumnText(new Jam.Shell.SHCOLUMNID(new System.Guid("{F29F85E0-4FF9-1068-AB91-08002B27B3D9}"), 9), false);
        }
      }
      catch
      {
        // Any failure while opening or reading returns null rather than partly filled metadata.
        return null;
      }

      if (!string.IsNullOrWhiteSpace(AMetadataDocument.Pages))
      {
        // A page value of "12" becomes "12 pages"; blank values are left as they were read.
        AMetadataDocument.Pages += " pages";
      }

      if (!string.IsNullOrWhiteSpace(AMetadataDocument.Characters))
      {
        AMetadataDocument.Characters += " chars";
      }

      // Details is filled only when there is a subject. Subject "Q3" with details "draft" gives
      // "Subject: Q3 draft", while details without a subject are dropped.
      if (!string.IsNullOrWhiteSpace(subject))
      {
        AMetadataDocument.Details = "Subject: " + subject;
        if (!string.IsNullOrWhiteSpace(details))
        {
          AMetadataDocument.Details += " " + details;
        }
      }

      return AMetadataDocument;
    }
  }
}
