using System;
using System.Runtime.Serialization;

// The generator of a seeded drop, whose state is saved with the game so that its drops go on where they stopped.
// (.NET's System.Random can't be serialized, so it keeps its own state: xorshift32.)
[Serializable]
public class SavedRandom : Random, ISerializable
{
	private uint state;

	public SavedRandom(int seed)
	{
		state = (uint)seed | 1u;
	}

	private SavedRandom(SerializationInfo info, StreamingContext context)
	{
		state = info.GetUInt32("state");
	}

	public void GetObjectData(SerializationInfo info, StreamingContext context)
	{
		info.AddValue("state", state);
	}

	protected override double Sample()
	{
		state ^= state << 13;
		state ^= state >> 17;
		state ^= state << 5;
		return state / 4294967296.0;
	}
}
