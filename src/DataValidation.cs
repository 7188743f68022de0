namespace Cyvivex;

/// <summary>
/// Deep data validation for the Cyvivex fine-tuning pipeline.
/// Validates JSONL datasets for SFT and DPO training.
/// </summary>
public static partial class DataValidation
{
}
