/// <summary>
/// A base sprite and the decal sprites drawn over it: drawing a decal shows the base with the decal on top.
/// </summary>
public class DecalSpriteSetting {
	public string baseSpriteName;
	public string[] decalSpriteNames;

	public DecalSpriteSetting (string baseSpriteName, string[] decalSpriteNames) {
		this.baseSpriteName = baseSpriteName;
		this.decalSpriteNames = decalSpriteNames;
	}
}
