public abstract class BoostEffect
{
	public string Description { get; protected set; }
	public string TimerDescription { get; protected set; }

	public virtual void OnStart()
	{

	}

	public virtual void OnEnd()
	{

	}

	/// <summary>
	/// Does nothing by default, so a boost keeps whatever Description it set once. Override only
	/// when the text depends on the magazine state.
	/// </summary>
	public virtual void UpdateDescription(BoostMagazine magazine)
	{
		// У многих бустов описание одинаковое в независимости от состояния; и при этом нигде не меняется
		// Чтобы не дублировать кучу одинакового кода в каждом бусте, делаем тут реализацию по умолчанию
	}
}
