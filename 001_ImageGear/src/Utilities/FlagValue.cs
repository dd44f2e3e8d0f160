namespace Utilities
{
 #pragma warning disable 1591

 /// <summary>Holds a value that can be read as a flag, an integer or a long.</summary>
 internal class FlagValue
 {
  internal long Bits;

  public FlagValue()
  {
   Bits = 0L;
  }

  public bool IsSet
  {
   get { return Bits != 0L; }
   set { Bits = value ? 1 : 0; }
  }

  public int IntValue
  {
   get { return (int)Bits; }
   set { Bits = value; }
  }

  public long LongValue
  {
   get { return Bits; }
   set { Bits = value; }
  }
 }
}
