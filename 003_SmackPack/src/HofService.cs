/// <summary>
/// Returns fixed answers and keeps no state: StartGame and AddScore return true, GetScores returns
/// an empty array and GetInfo returns null.
/// </summary>
public class HofService {
  
  public HofService() {
  }

  public bool StartGame ( Gameplay gameplay ) {
    return true;
  }
  
  public HofScore[] GetScores(int game) {
    return new HofScore[0];
  }
 
  public bool AddScore(HofScore score) {
    return true;
  }
 
  public System.Xml.XmlNode GetInfo(string entrycode, string request) {
    return null;
  }
}
