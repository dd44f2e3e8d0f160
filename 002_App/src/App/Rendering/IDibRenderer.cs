/*
 * Declares operations that draw an ImGear DIB to a file handle at an offset and an x, y position;
 * Render also takes three boolean options.
 */
namespace App.Rendering {
  using ImageGear.Core;
  using ToolkitModules;

  internal interface IDibRenderer {

    void Render(FileHandle handle, int offset, ImGearDIB dib, int x, int y, bool optionA, bool optionB, bool optionC);

    void Blit(FileHandle handle, int offset, ImGearDIB dib, int x, int y);

    void Stretch(FileHandle handle, int offset, ImGearDIB dib, int x, int y);

    void Overlay(FileHandle handle, int offset, ImGearDIB dib, int x, int y);

    void Invert(FileHandle handle, int offset, ImGearDIB dib, int x, int y); 
  }
}
