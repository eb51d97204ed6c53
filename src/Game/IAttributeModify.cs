namespace Game
{
	// something that changes a unit's attributes while it is equipped (BuffContainer, SkillData)
	public interface IAttributeModify
	{
	}
}
