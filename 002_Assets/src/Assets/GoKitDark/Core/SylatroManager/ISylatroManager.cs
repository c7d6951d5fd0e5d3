/// <summary>
/// Manager contract: a pre-instantiation setup step and a flag saying whether it can be
/// instantiated.
/// </summary>
public interface ISylatroManager
{
	void SetupPreInstantiation();
	bool CanBeInstantiated { get; }
}
