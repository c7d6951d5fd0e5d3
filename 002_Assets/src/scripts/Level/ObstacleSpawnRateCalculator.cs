/*
 * Parses the per-area spawn formulas once in the constructor and then answers spawn counts for the
 * selected area. Parse fills _configurations keyed by area name. SelectConfiguration points
 * _selectedConfiguration at one of those entries and falls back to "Default". GetSpawnRate
 * evaluates the chosen formula with the tile depth and the game's difficulty. The constructor
 * selects LevelTileArea.None, so the Default formulas apply until another area is chosen, unless
 * the file has an area named None.
 */
using System;
using System.Collections;
using System.Collections.Generic;

// Spawn budgets per compound tile from the spawn rate configuration: JSON {"<LevelTileArea>|Default": {"<ObstacleType>": "<formula>"}};
// formulas are NCalc expressions of [blockDepth] and [difficulty].
public class ObstacleSpawnRateCalculator
{
    private const string DEFAULT_AREA_KEY = "Default";

    /// <summary>
    /// Keys are the raw JSON area names, matched against LevelTileArea.ToString() exactly.
    /// </summary>
    private readonly Dictionary<string, Dictionary<ObstacleType, NCalc.Expression>> _configurations = new Dictionary<string, Dictionary<ObstacleType, NCalc.Expression>>();
    private Dictionary<ObstacleType, NCalc.Expression> _selectedConfiguration;

    public ObstacleSpawnRateCalculator(string json)
    {
        // When Parse returns false partway through, the areas stored before that point stay in
        // _configurations and can still be selected.
        IsConfigurationValid = Parse(json);
        SelectConfiguration(LevelTileArea.None);
    }

    public bool IsConfigurationValid { get; private set; }

    private bool Parse(string json)
    {
        Hashtable areas = string.IsNullOrEmpty(json) ? null : MiniJSON.jsonDecode(json) as Hashtable;
        if (areas == null || areas.Count == 0)
        {
            return false;
        }
        foreach (DictionaryEntry area in areas)
        {
            Hashtable formulas = area.Value as Hashtable;
            if (formulas == null)
            {
                return false;
            }
            Dictionary<ObstacleType, NCalc.Expression> configuration = new Dictionary<ObstacleType, NCalc.Expression>();
            foreach (DictionaryEntry formula in formulas)
            {
                ObstacleType obstacleType;
                // An unknown obstacle name or a non-string formula rejects the whole file, not
                // just that entry.
                if (!EnumUtil.TryParse((string)formula.Key, out obstacleType) || !(formula.Value is string))
                {
                    return false;
                }
                NCalc.Expression expression = new NCalc.Expression((string)formula.Value);
                // Each formula is test-run at blockDepth 1 and difficulty 0. A negative result, or
                // an evaluation error returned as -1, rejects the file.
                if (expression.HasErrors() || Evaluate(expression, 1f, 0f) < 0f)
                {
                    return false;
                }
                configuration[obstacleType] = expression;
            }
            _configurations[(string)area.Key] = configuration;
        }
        return true;
    }

    private static float Evaluate(NCalc.Expression expression, float blockDepth, float difficulty)
    {
        // The parameters are written into the shared expression object before each run, replacing
        // the previous call's values.
        expression.Parameters["blockDepth"] = (double)blockDepth;
        expression.Parameters["difficulty"] = (double)difficulty;
        try
        {
            return Convert.ToSingle(expression.Evaluate());
        }
        catch (Exception exception)
        {
            Log.Error(typeof(ObstacleSpawnRateCalculator), "Spawn rate formula '{0}' failed: {1}", expression.ParsedExpression, exception.Message);
            // -1 marks a failure: Parse treats it as invalid, and GetSpawnRate clamps it to 0.
            return -1f;
        }
    }

    // The area's own formulas, else the defaults.
    public void SelectConfiguration(LevelTileArea levelTileArea)
    {
        if (!_configurations.TryGetValue(levelTileArea.ToString(), out _selectedConfiguration))
        {
            // If neither the area nor Default exists, TryGetValue leaves _selectedConfiguration
            // null and every rate comes out 0.
            _configurations.TryGetValue(DEFAULT_AREA_KEY, out _selectedConfiguration);
        }
    }

    // How many obstacles of a type a compound tile blockDepth blocks deep gets at the current difficulty (0 when unconfigured).
    public int GetSpawnRate(ObstacleType obstacleType, float blockDepth, float probabilityMultiplier = 1f)
    {
        NCalc.Expression expression;
        if (_selectedConfiguration == null || !_selectedConfiguration.TryGetValue(obstacleType, out expression))
        {
            return 0;
        }
        // Without a GameStatus instance, difficulty is taken as 0.
        float difficulty = GameStatus.instance != null ? GameStatus.instance.Difficulty : 0f;
        // Math.Round rounds halves to even before the floor at 0 is applied. For example, 2.5
        // gives 2, 1.5 gives 2, and -3 gives 0.
        return Math.Max(0, (int)Math.Round(Evaluate(expression, blockDepth, difficulty) * probabilityMultiplier));
    }
}
