/*
 * Generates or previews the next code for an integer reference code id, and resets its sequence.
 */
namespace portal.Services;

public interface IReferenceCodeGeneratorService
{
    Task<string> GenerateNextCodeAsync(int referenceCodeId);
    Task<string> PreviewNextCodeAsync(int referenceCodeId);
    Task ResetSequenceAsync(int referenceCodeId);
}
