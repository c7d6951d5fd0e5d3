/// <summary>
/// Holds a rank position and, optionally, how many competitors it was ranked among, with -1 meaning
/// the count is unknown. FormattedValue picks one of two localisation keys depending on whether the
/// count is known, and ToString includes that text.
/// </summary>
public class ScoreRank {

	public const int UNKNOW_NUMBER_OF_COMPETITORS = -1;
		
	#region hmm...
	/// <summary>
	/// Example: new ScoreRank(3) reports IsNumberOfCompetitorsKnown as false.
	/// </summary>
	public ScoreRank(int value) : this(value, UNKNOW_NUMBER_OF_COMPETITORS){}

	public ScoreRank(int value, int numberOfCompetitors) {
		this.Value = value;
		this.NumberOfCompetitors = numberOfCompetitors;
	}
		
	public int Value { get; private set; }

	public int NumberOfCompetitors { get; private set; }
		
	public bool IsNumberOfCompetitorsKnown {
		get {
			return NumberOfCompetitors != UNKNOW_NUMBER_OF_COMPETITORS;
		}
	}
	public string FormattedValue {
		get {
			if (IsNumberOfCompetitorsKnown) {
				return SingletonMonoBehaviour<LocalizationManager>.instance.GetEx("RANK_FORMATED_WITH_COMPETITORS", false, new object[] {
						Value,
						NumberOfCompetitors
					}).text;
			}
			return SingletonMonoBehaviour<LocalizationManager>.instance.GetEx("RANK_FORMATED_WITHOUT_COMPETITORS", false, new object[] {
						Value
					}).text;
		}
	}

		public override string ToString () {
		return string.Format ("[ScoreRank: Value={0}, IsNumberOfCompetitorsKnown={1}, NumberOfCompetitors={2}, FormattedValue={3}]", new object[]{Value, IsNumberOfCompetitorsKnown, NumberOfCompetitors, FormattedValue});
		}
	#endregion
}
