/*
 * Holds one score value with its type, its player and an optional map of ranks that SetRank fills
 * in later. Both == and Equals(Score) compare only ScoreType, Value and PlayerId, so two scores
 * that differ only in name or ranks count as equal.
 */
using System;
using System.Collections.Generic;
using Parse;

public class Score
{
	/// <summary>
	/// A score built without a player carries empty strings for its id and name, not null.
	/// </summary>
	public Score(ScoreType scoreType, long value) : this(scoreType, value, string.Empty, string.Empty)
	{
		
	}
	
	public Score(ScoreType scoreType, long value, string playerId, string playerName)
	{
		ScoreType = scoreType;
		Value = value;
		
		PlayerId = playerId;
		PlayerName = playerName;
	}
    
    public ScoreType ScoreType
    {
		get;
		private set;
	}

          
    public long Value
	{
        get;
		protected set;
        
    }

    public string PlayerId
	{
        get;
		private set;
    }
    
    public string PlayerName
	{
        get;
		private set;
		
    }
    
	public Dictionary<ScoreRankType, ScoreRank> Ranks
	{
		get;
		protected set;
	}
	
	public void SetRank(ScoreRankType scoreRankType, ScoreRank scoreRank)
	{
		// Ranks stays null until the first SetRank; setting the same rank type again replaces the
		// earlier entry.
		if(Ranks == null)
		{
			Ranks = new Dictionary<ScoreRankType, ScoreRank>();
		}
		
		Ranks[scoreRankType] = scoreRank;
	}
	
	public ScoreRank GetRank(ScoreRankType scoreRankType)
	{
		if(Ranks == null)
		{
			return null;
		}
		
		ScoreRank rank = null;
		return Ranks.TryGetValue(scoreRankType, out rank) ? rank : null;
	}
	
	protected string GetRanksToString()
	{
		// Prints "null" when no rank was ever set.
		return Ranks == null ? "null" : Ranks.ToStringEx(false);
	}
    
    public override string ToString ()
    {
        return string.Format ("[Score: ScoreType={0}, Value={1}, PlayerId={2}, PlayerName={3}, Ranks={4}]",
                              ScoreType, Value, PlayerId, PlayerName, GetRanksToString ());
    }
	
	public bool Equals(Score score)
	{
		return score == this;
	}
	
	public override bool Equals(object obj)
	{
		return base.Equals(obj);
	}

	public static bool operator ==(Score a, Score b)
	{
		// Handles the both-null and same-instance cases before the one-sided null check below.
		if(Object.ReferenceEquals(a, b))
		{
			return true;
		}
		
		//If one is null, but not both, return false.
		if(((object)a == null) || ((object)b == null))
		{
			return false;
		}
		
		return a.ScoreType == b.ScoreType && a.Value == b.Value && a.PlayerId == b.PlayerId;
	}
	
	public static bool operator !=(Score a, Score b)
	{
		return !(a == b);
	}
}
