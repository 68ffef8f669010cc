/*
 * Holds validation attributes for uploaded IFormFile properties. Both return success for any value
 * that is not an IFormFile. So a null property (no upload) passes, and a List<IFormFile> property
 * is not checked file by file.
 */
using Microsoft.AspNetCore.Http;
using System.ComponentModel.DataAnnotations;
using System.IO;

namespace portal.DTOs.Validations;

/// <summary>
/// Ràng buộc kích thước file không vượt quá giới hạn chỉ định (đơn vị: Bytes).
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class MaxFileSizeAttribute(int maxBytes) : ValidationAttribute
{
  private readonly int _maxBytes = maxBytes;

  protected override ValidationResult? IsValid(object? value, ValidationContext context)
  {
    if (value is IFormFile file)
    {
      // The file length is in bytes and the comparison is strict, so a file exactly at the limit
      // passes. The default message uses integer division. With 5242880 bytes it reads "5 MB",
      // with 1572864 it reads "1 MB", and below 1048576 it reads "0 MB". A set ErrorMessage
      // replaces this text.
      if (file.Length > _maxBytes)
      {
        return new ValidationResult(ErrorMessage ?? $"Maximum allowed file size is {_maxBytes / (1024 * 1024)} MB.");
      }
    }
    return ValidationResult.Success;
  }
}

/// <summary>
/// Ràng buộc đuôi file mở rộng (Extension) phải nằm trong danh sách cho phép (ví dụ .jpg, .png).
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class AllowedExtensionsAttribute(string[] extensions) : ValidationAttribute
{
  private readonly string[] _extensions = extensions;

  protected override ValidationResult? IsValid(object? value, ValidationContext context)
  {
    if (value is IFormFile file)
    {
      var extension = Path.GetExtension(file.FileName);
      // GetExtension keeps the leading dot, and the result is lowercased. So the allowed list must
      // hold lowercase entries with the dot, such as ".jpg". "photo.JPG" gives ".jpg" and matches,
      // while a name with no extension is always rejected.
      if (string.IsNullOrEmpty(extension) || Array.IndexOf(_extensions, extension.ToLower()) < 0)
      {
        return new ValidationResult(ErrorMessage ?? "This file extension is not allowed.");
      }
    }
    return ValidationResult.Success;
  }
}
