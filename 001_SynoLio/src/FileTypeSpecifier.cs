/*
 * Describes a file type by a normalized extension and an optional description: the constructor
 * lower-cases the extension and adds a leading dot, so "TXT" and ".txt" both become ".txt".
 */
using System;

namespace SynoLio
{
  public class FileTypeSpecifier
  {
    public string Description { get; }
    public string Extension { get; }

    public FileTypeSpecifier(string extension, string description = "")
    {
      if (string.IsNullOrEmpty(extension))
        throw new ArgumentException("The extension must not be null or empty", "extension");

      Extension = extension.ToLower();

      if (!Extension.StartsWith("."))
        Extension = "." + Extension;

      Description = description ?? "";
    }

    public override string ToString()
    {
      // For example, description "Text" with extension ".txt" shows as "Text (.txt)".
      if (!string.IsNullOrEmpty(Description))
        return Description + " (" + Extension + ")";
      else
        return Extension;
    }
  }
}
