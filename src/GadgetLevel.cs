/// <summary>
/// Holds a single Gadget reference, which the constructor sets.
/// </summary>
public struct GadgetLevel
{
	public Gadget m_gadget;

	public GadgetLevel(Gadget gadget)
	{
		m_gadget = gadget;
	}
}
