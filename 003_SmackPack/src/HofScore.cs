/*
 * Holds one hall-of-fame entry and a checksum over its fields. The short constructor records the
 * platform and a UTC time cut to whole seconds, then computes check from ToString. The full
 * constructor takes every field as given. Certified recomputes the checksum to tell whether the
 * stored check still matches. Equals and the checksum both use ToString, which joins game, value,
 * name, time and platform with '#', so check, synchronized and local affect neither.
 */
using System;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Globalization;

public class HofScore : IEquatable<HofScore>
{
  private int gameField;
  private int valueField;
  private string nameField;
  private DateTime datetimeField;
  private string platformField;
  private uint checkField;
  private bool synchronizedField;
  public bool local;

  public HofScore()
  {
  }

  public HofScore ( int game, int value, string name )
  {
    this.game = game;
    this.value = value;
    this.name = name;
    this.platform = Environment.OSVersion.ToString();
    this.datetime = DateTime.Now.ToUniversalTime();
    // Dropping the milliseconds makes the .fff part of ToString read 000 for every score created
    // this way.
    datetime = datetime.AddMilliseconds ( -datetime.Millisecond );
    // This must run after every field that ToString uses has been set, because the checksum is
    // taken over that string.
    this.check = CheckGet();
    this.synchronized = false;
    this.local = true;
  }

  public HofScore (
    int game,
    int value,
    string name,
    DateTime datetime,
    string platform,
    uint check,
    bool synchronized,
    bool local )
  {
    this.game = game;
    this.value = value;
    this.name = name;
    this.platform = platform;
    this.datetime = datetime;
    this.check = check;
    this.synchronized = synchronized;
    this.local = local;
  }

  public int game {
    get {
      return this.gameField;
    } set {
      this.gameField = value;
    }
  }

  public int value {
    get {
      return this.valueField;
    } set {
      this.valueField = value;
    }
  }

  public string name {
    get {
      return this.nameField;
    } set {
      this.nameField = value;
    }
  }

  public System.DateTime datetime {
    get {
      return this.datetimeField;
    } set {
      this.datetimeField = value;
    }
  }

  public string platform {
    get {
      return this.platformField;
    } set {
      this.platformField = value;
    }
  }

  public uint check {
    get {
      return this.checkField;
    } set {
      this.checkField = value;
    }
  }

  public bool synchronized {
    get {
      return this.synchronizedField;
    } set {
      this.synchronizedField = value;
    }
  }

  public String Name() {
    String name2 = name;
    if ( String.Empty == name2.Trim() ) {
      name2 = "<no name>";
    }
    return name2;
  }

  public bool Equals ( HofScore score ) {
    return ToString() == score.ToString();
  }

  public bool Certified() {
    return check == CheckGet();
  }

  public override String ToString() {
    // A culture built from an empty name is the invariant culture, so the text and its checksum do
    // not change with the machine's locale.
    return game + "#" + value + "#" + name + "#" + datetime.ToString ( "MM/dd/yyyy hh:mm:ss.fff tt", new CultureInfo ( "", false ) ) + "#" + platform;
  }

  private UInt32 CheckGet() {
    String text = ToString();
    UInt32 index = 0, sum = 0;
    foreach ( char character in text ) {
      // Each character adds 17 times its code, and the fourth character adds 53 more; uint
      // addition wraps on overflow. For "1#50" the sum is 833 + 595 + 901 + (53 + 816) = 3198.
      sum += ( 3 == index ? 53u : 0u ) + character * 17u;
      ++index;
    }
    return sum;
  }
}
