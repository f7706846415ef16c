/*
 * Equips the weapon whose id is stored in the current save under "StartingWeaponID" onto the
 * target unit's weapon controller. The id defaults to 0 when the key is absent. If that id matches
 * no weapon in the database, nothing is equipped. No equip effect is requested, and MoveNext
 * follows the "to" connection.
 */
using System.Collections;
using XNode;

[Node.NodeTint("#2213CC")]
[Node.CreateNodeMenu("Function/저장된 무기 장착시키기", 700)]
public class FunctionNode_EquipSavedWeapon : ConversationNode
{
    [Node.Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, Node.TypeConstraint.Strict)]
    public ConversationEmpty from;
    [Node.Output(ShowBackingValue.Never, ConnectionType.Override)]
    public ConversationEmpty to;


    [Node.Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, Node.TypeConstraint.Strict)]
    public UnitAvatar target;

    public override IEnumerator DoSomething()
    {
        yield return base.DoSomething();

        var weaponId = SaveManager.Current.GetInt("StartingWeaponID", 0);
        if (WeaponDatabase.FindWeaponById(weaponId) != null)
            GetInputValue("target", target).GetComponent<WeaponControllerSimple>().EquipWeapon(true, weaponId, false);
    }

    public override ConversationNode MoveNext()
    {
        var port = GetOutputPort("to"); 
        
        return (ConversationNode) port.Connection.node;
    }
}
