/*
 * Describes one PVP opponent: user ID, nickname, unit deck, bus paint, equipped parts, and whether
 * they were already defeated. All properties are set only by the constructor.
 */
using System.Collections.Generic;

public class PVPEnemy
{
	public PVPEnemy(string userId, string nick, List<PVPUnit> deck, PaintManager.Paint paint, List<OwnedPart> parts, bool alreadyDefeated)
	{
		UserId = userId;
		Nick = nick;
		Deck = deck;
		AlreadyDefeated = alreadyDefeated;
		BusPaint = paint;
		EquippedParts = parts;
	}

	public string UserId { get; private set; }
	public string Nick { get; private set; }
	public List<PVPUnit> Deck { get; private set; }
	public bool AlreadyDefeated { get; private set; }
	public PaintManager.Paint BusPaint { get; private set; }
	public List<OwnedPart> EquippedParts { get; private set; }
}
