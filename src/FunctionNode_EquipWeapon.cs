/*
 * Equips a weapon chosen in the inspector onto a target unit, with an optional equip effect, then
 * continues along "to". The target comes from the connected port or falls back to the field.
 */
using System.Collections;
using XNode;

[Node.NodeTint("#2213CC")]
[Node.CreateNodeMenu("Function/무기 장착시키기", 700)]
public class FunctionNode_EquipWeapon : ConversationNode
{
    [Node.Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, Node.TypeConstraint.Strict)]
    public ConversationEmpty from;
    [Node.Output(ShowBackingValue.Never, ConnectionType.Override)]
    public ConversationEmpty to;
    [Node.Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, Node.TypeConstraint.Strict)]
    public UnitAvatar target;
    public WeaponEntity weapon;
    public bool createEquipFx;

    public override IEnumerator DoSomething()
    {
        yield return base.DoSomething();
        
        var target = GetInputValue("target", this.target);
        // Preconditions: the target, its WeaponControllerSimple component and weapon must all be
        // non-null when this runs.
        target.GetComponent<WeaponControllerSimple>().EquipWeapon(true, weapon.id, createEquipFx);
    }

    public override ConversationNode MoveNext()
    {
        var port = GetOutputPort("to"); 
        
        return (ConversationNode) port.Connection.node;
    }
}
