/*
 * Creates a DIB renderer configured by two boolean options.
 */
namespace App.Rendering {

  internal interface IDibRendererFactory {
    IDibRenderer Create(bool optionA, bool optionB);
  }
}
