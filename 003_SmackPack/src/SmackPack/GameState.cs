/*!
\file GameState.cs
*/
namespace SmackPack
{
  /*!
  \brief GameState class

  Saves game state.
*/
  public class GameState
  {
    private const int ScoreForExtraLive = 10000;
    private string url;
    private bool practise;

    /*!
      \brief Constructor of GameState.
    */
    public GameState ( string url, bool practise )
    {
      this.url = url;
      this.practise = practise;
      next = "";
      title = "";
      game = -1;
      level = 1;
      score = 0;
      lives = 0;
      finalScore = null;
      rank = null;
    }

    /*!
      \brief Getter of URL.
    */
    public string UrlGet() { return url; }

    /*!
      \brief Getter of Practise flag.
    */
    public bool PractiseGet() { return practise; }

    /*!
      \brief String to store the url of the next arena.
    */
    private string next;
    /*!
      \brief String to store the title of arena.
    */
    private string title;

    /*!
      \brief Getter of arena title.
    */
    public string TitleGet() { return title; }
    /*!
      \brief Game number.
    */
    private int game;

    /*!
      \brief Getter of Game number.
    */
    public int GameGet() { return game; }
    
    /*!
      \brief Level variable.
    */
    private int level;

    /*!
      \brief Getter of level.
    */
    public int LevelGet() { return level; }

    /*!
      \brief Score variable.
    */
    private int score;

    /*!
      \brief Getter of score.
    */
    public int ScoreGet() { return score; }

    /*!
      \brief Setter for the score.
    */
    public void ScoreSet ( int score )
    {
      // Extra lives come from crossing a multiple of 10,000, not from the size of the gain. Going
      // from 9,500 to 10,200 gives 10,200/10,000 - 9,500/10,000 = 1 - 0 = 1 life. Going from
      // 10,000 to 19,999 gives none. A lower score takes lives away.
      int scoreOld = this.score / ScoreForExtraLive;
      int scoreNew = score / ScoreForExtraLive;
      int additionalLive = scoreNew - scoreOld;
      lives += additionalLive;
    
      this.score = score;
    }

    /*!
      \brief Lives variable.
    */
    private int lives;

    /*!
      \brief Getter of lives.
    */
    public int LivesGet() { return lives; }

    /*!
      \brief When new player gets into arena this function is called and player gets lifes.
    */
    public void GameStart ( int game )
    {
      // Only the first call with a non-negative game number starts a game and hands out 3 lives.
      // Later calls change nothing, because game is never set back to -1 here.
      if ( 0 <= game && -1 == this.game )
      {
        this.game = game;
        SmackPack.Controller.Activate();
        SmackPack.HOF.HOFs.GameStart ( game );
        lives = 3;
      }
    }

    /*!
      \brief Final Score variable.
    */
    // saves the HofScore instance
    private HofScore finalScore;

    /*!
      \brief Rank variable.
    */
    private int? rank;

    /*!
      \brief Getter of Rank.
    */
    public int? RankGet()
    {
      int? rank = null;
      // While game is still -1 there is no hall of fame to rank against, so the rank stays null.
      if ( 0 <= game )
      {
        rank = SmackPack.HOF.HOFs.RankGet ( game, score );
      }
      return rank;
    }

    public int GetMinimalScoreRanking()
    {
      return SmackPack.HOF.HOFs.GetMinimalScoreRanking ( game );
    }

    public int GetMinimalScoreNextRank()
    {
      return SmackPack.HOF.HOFs.GetMinimalScoreNextRank ( game, score );
    }

    public int? GetBestPlayer ( ref string name )
    {
      return SmackPack.HOF.HOFs.GetBestPlayer ( ref name, game );
    }

    /*!
      \brief Getter of Final Score.
    */
    // allows to get the HofScore instance
    public HofScore FinalScoreGet() { return finalScore; }

    /*!
      \brief Handles the loss of a life and selects the next arena.
    */
    public void OnLiveOver ( bool submitGameEnd, string playerInput, bool abort )
    {
      // Aborting drops every remaining life at once, so the game-over branch below runs at once.
      if ( abort )
      {
        lives = 0;
      }
      else
      {
        --lives;
      }

      if ( practise )
      {
        next = "Back";
      }
      else if ( 0 < lives )
      {
        next = url;
      }
      else
      {
        next = "Back";
        // if final score is already saved, don't do it again
        if ( null == finalScore )
        {
          if ( submitGameEnd )
          {
            finalScore = HOF.HOFs.GameEnd ( game, score, playerInput );
            OnGoto ( "HOF " + game );
          }
          else if ( 0 <= game )
          {
            // An empty title marks the first pass through game over. It builds the score text and
            // shows the game-over arena once. A later pass uses the stored rank to decide on the
            // congratulation arena.
            if ( "" == title )
            {
              title = "You score " + score;
              // Kept in the field so that the later pass can read it.
              rank = RankGet();
              if ( null != rank )
              {
                title += ", rank " + rank + "!";
              }
              OnGoto ( "Levels/gameover" );
              Sounds.SoundGameOver();
            }
            else
            {
              // show the congratulation arena when a rank was reached
              if ( null != rank )
              {
                OnGoto ( "Levels/congrats" );
              }
            }
          }
        }
      }
    }

    /*!
      \brief Sets the Goto state.
    */
    public void OnGoto ( string url )
    {
      // Every jump counts as a level, including the hall of fame and game-over arenas.
      ++level;
      next = url;
    }

    /*!
      \brief Checks whether the next state is Back.
    */
    public bool Back() { return "Back" == next; }

    /*!
      \brief Checks whether a next state is pending.
    */
    public bool Next() { return "" != next; }

    /*!
      \brief Steps to the next state.
    */
    public bool Step()
    {
      // Consumes the pending target. Returns false and leaves url unchanged when nothing is
      // pending.
      bool stepped = false;
      if ( "" != next )
      {
        stepped = true;
        url = next;
        next = "";
      }
      return stepped;
    }
  }
}
