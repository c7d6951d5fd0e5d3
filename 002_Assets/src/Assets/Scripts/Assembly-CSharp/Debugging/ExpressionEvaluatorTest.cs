/*
 * Benchmarks an NCalc expression. Awake sets _execute so one run happens at startup. Each run
 * binds x, y and z, evaluates the expression 10,000 times, and logs the result with the real
 * elapsed time.
 */
using ZensaLor;
using NCalc;
using UnityEngine;

[ExecuteInEditMode]
public class ExpressionEvaluatorTest : MonoBehaviour
{
    public string _expression;
    public StatisticType[] _triggerStatistics;
    public int _x = 1;
    public int _y = 1;
    public int _z = 1;
    
    public bool _execute;
    
    private void Awake()
    {
        _execute = true;
    }
    
    private void Update()
    {
        if (!_execute)
            return;

        _execute = false;

        var e = new NCalc.Expression(_expression);

        e.Parameters["x"] = _x;
        e.Parameters["y"] = _y;
        e.Parameters["z"] = _z;

        var stopwatch = Stopwatch.StartNew();
        for (int i=0; i<10000; i++)
        {
            e.Evaluate();
        }

        // The logged result comes from an extra evaluation after the stopwatch's timed loop.
        Log.Debug(this, "{0} = {1}, 10k evaluations took {2}", _expression, e.Evaluate(), stopwatch.GetElapsedTime(TimeType.RealTime));
    }
}
