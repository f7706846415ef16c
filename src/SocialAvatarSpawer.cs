/*
 * Places a networked NPC avatar on the server from a SocialIDEntity and configures its faction,
 * stats, role, merchant type and starting buffs. Spawning goes through ManualSpawn and is
 * triggered by OnStartServer or SetRandomID, depending on spawnTime; both first check enableSpawn
 * and an optional switch condition. With Custom, nothing spawns unless ManualSpawn is called
 * directly. OnStopServer destroys whatever was spawned, Export and Import write and read the
 * editable settings as XML, and the placement sprite is hidden at runtime.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Mirror;
using UnityEngine;

[ExecuteInEditMode]
public class SocialAvatarSpawer : NetworkAreaProp, IXml, IRandomID
{
	public bool enableSpawn = true;
	public SocialIDEntity socialID = null;
	public RoleGraph roleOverride = null;

	[Header("Position Offset By Switch")] 
	public Vector2 positionOffsetSwitch = Vector2.zero;
	public string positionOffsetSwitchCriteria = "";
	public bool positionOffsetSwitchTargetValue = true;
	
	[Header("Switch Related")]
	public string destinySwitchCriteria = "";
	public bool destinySwitchTargetValue = true;
	/// <summary>
	/// Selects the store the destiny criteria is read from: true uses SwitchManager.GetSwitch,
	/// false uses GetDestinySwitch.
	/// </summary>
	public bool isNormalSwitch = false;
	
	[Header("Additional Stats")]
	public int additionalHPPercent = 0;
	public int additionalATKPercent = 0;

	/// <summary>
	/// Free-form id/value pairs handed to AddCustomStatUnsafe on the spawned avatar, one call per
	/// entry.
	/// </summary>
	[System.Serializable]
	public class CustomStatUnsafeMetadata
	{
		public string id = "";
		public int value = 0;
	}

	[Header("Custom Stats")] public CustomStatUnsafeMetadata[] customStatUnsafe = new CustomStatUnsafeMetadata[0];

	
	
	public enum ESpawnTime
	{
		OnStartServer,
		SetRandomID,
		/// <summary>
		/// Neither automatic path spawns for Custom; ManualSpawn has to be called directly.
		/// </summary>
		Custom,
	}

	public ESpawnTime spawnTime = ESpawnTime.OnStartServer;
	
	public bool startsDead = false;

	public bool overrideMerchantType = false;
	public EProceduralMerchantType merchantType = EProceduralMerchantType.None;
	
	public SpriteRenderer spriteRenderer = null;
	public Sprite emptyAvatarSprite = null;

	
	
	/// <summary>
	/// Server-side reference that OnStopServer uses to destroy the avatar.
	/// </summary>
	private GameObject spawned = null;

	[Header("Spawn Parameter")]
	[TextArea(3, 10)]
	public string spawnParameter = "";
	
	public UnitAI_NewBasic SpawnedCharacter { get; private set; }

	/// <summary>
	/// Passed to the avatar in ManualSpawn; with OnStartServer timing it holds whatever was set
	/// beforehand, which is 0 by default.
	/// </summary>
	public int RandomID { get; private set; } = 0;

	public bool disableAIOnSpawned = false;


	private void OnDrawGizmos()
	{
		Gizmos.color = Color.green;
		Gizmos.DrawWireSphere(transform.position, 0.125f);
		
	}
	
	private void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.magenta;
	
		
		if (positionOffsetSwitchCriteria.IsNullOrWhiteSpace() == false)
			Gizmos.DrawWireSphere(transform.position + (Vector3)positionOffsetSwitch, 0.125f);
	}

	private void Awake()
	{
		// The sprite is a placement marker. With ExecuteInEditMode it stays visible in the editor
		// and is hidden only in play mode.
		if (Application.isPlaying)
			spriteRenderer.enabled = false;
	}

	public override void OnStartServer()
	{
		base.OnStartServer();

		if (this.spawnTime == ESpawnTime.OnStartServer)
		{
			if (enableSpawn == false)
				return;
			
			// handle switch.
			if (string.IsNullOrWhiteSpace(this.destinySwitchCriteria) == false)
			{
				if (this.isNormalSwitch)
				{
					if (SwitchManager.GetSwitch(this.destinySwitchCriteria) != this.destinySwitchTargetValue)
						return;
				}
				else
				{
					if (SwitchManager.GetDestinySwitch(this.destinySwitchCriteria) != this.destinySwitchTargetValue)
						return;
				}
				
			}
			
			this.ManualSpawn();
		}
	}

	public override void OnStopServer()
	{
		base.OnStopServer();

		if (this.spawned)
		{
			NetworkServer.Destroy(this.spawned);
			this.spawned = null;
		}
	}

	public void ManualSpawn()
	{
		Vector3 pos = transform.position;
		// Flattened to z = 0 regardless of the spawner's own depth.
		pos.z = 0;
		
		if (string.IsNullOrWhiteSpace(this.positionOffsetSwitchCriteria) == false)
			if (SwitchManager.GetSwitch(this.positionOffsetSwitchCriteria) == this.positionOffsetSwitchTargetValue)
		{
			pos.x += this.positionOffsetSwitch.x;
			pos.y += this.positionOffsetSwitch.y;
		}
		
		
		GameObject spawn = Instantiate(this.socialID.avatarPrefab, pos, Quaternion.identity);
		// The avatar is spawned on the network before any of the configuration below runs.
		NetworkServer.Spawn(spawn);
		
		if (this.socialID)
		{
			UnitAvatar avatar = spawn.GetComponent<UnitAvatar>();
			
			avatar.SetRandomID(this.RandomID);
			avatar.ChangeFaction(socialID.startingFaction.name);
			
			if (this.startsDead)
				avatar.ForceDie();


			avatar.AddMaxHpPercent(this.additionalHPPercent);
			avatar.AddCustomStat(ECustomStat.AllDamageBonus, this.additionalATKPercent);

			foreach (var i in customStatUnsafe)
				avatar.AddCustomStatUnsafe(i.id, i.value);

			

			string roleName = "";

			// roleOverride takes precedence over the SocialID's npcRole; with neither set, the
			// role name stays empty.
			if (this.roleOverride)
			{
				roleName = this.roleOverride.name;
			}
			else
			{
				if (this.socialID.npcRole)
					roleName = this.socialID.npcRole.name;
			}
			
			var actualMerchantType = this.socialID.proceduralMerchantType;
			if (this.overrideMerchantType)
			{
				actualMerchantType = this.merchantType;
			}
			
			UnitAI_NewBasic unitAI = spawn.GetComponent<UnitAI_NewBasic>();
			unitAI.SetSocialID(socialID.name, socialID.aName.key, socialID.personality, socialID.alignment, 
				roleName, actualMerchantType,
				socialID.startingMoney, socialID.startingItems);
			
			if (this.socialID.overridePeacrfulAIType)
				unitAI.peacefulAIType = this.socialID.peacefulAIType;

			if (this.disableAIOnSpawned)
				unitAI.enabled = false;
			
			if (!string.IsNullOrWhiteSpace(this.spawnParameter))
			{
				try
				{
					// The format is one "key value" pair per line, separated by a single space; a
					// line with any other number of space-separated parts is skipped silently. For
					// example, "StartingBuff Burn" applies the buff found under that name, and an
					// unknown name only logs a warning.
					string[] lines = this.spawnParameter.Split('\n', System.StringSplitOptions.None);
					
					foreach(string line in lines)
					{
						string[] parts = line.Split(' ', System.StringSplitOptions.None);
						
						if (parts.Length == 2)
						{
							string key = parts[0];
							string value = parts[1];
							
							if (key == "StartingBuff")
							{
								CharacterBuff buff = UnitDatabase.GetBuff(value);
								if (buff)
								{
									avatar.ApplyBuff(buff, 1, null, true);
								}
								else
								{
									Debug.LogWarning($"Debuff {value} not found");
								}
							}
							else
							{
								Debug.LogWarning($"Unknown spawn parameter: {key}");
							}
						}
					}
				}
				catch (System.Exception ex)
				{
					// Any exception while applying parameters is logged, and the rest of the spawn
					// still completes.
					Debug.LogError($"SpawnParameter 오류: {ex.Message}");
				}
			}
			
			// SpawnedCharacter is set only when socialID is present, while spawned is recorded in
			// both cases.
			this.SpawnedCharacter = unitAI;
		}
		
		this.spawned = spawn;
	}

	/// <summary>
	/// Produces one socialAvatarSpawner element keyed by a socialID name attribute. startsDead, the
	/// stats and the merchant fields are always written; roleOverride, the switch trio, custom
	/// stats and spawnParameter are written only when set. Position offset, spawnTime, enableSpawn
	/// and disableAIOnSpawned are not written, so Import leaves them at their scene values.
	/// </summary>
	public XElement Export()
	{
		XAttribute att = new XAttribute("socialID", this.socialID.name);
		
		XElement element = new XElement("socialAvatarSpawner", att);

		XElement is_dead = new XElement("startsDead", this.startsDead.ToString());
		element.Add(is_dead);
	
		if (this.roleOverride)
		{
			XElement role = new XElement("roleOverride", this.roleOverride.name);
			element.Add(role);
		}

		// switch related
		if (string.IsNullOrWhiteSpace(this.destinySwitchCriteria) == false)
		{
			XElement switch_criteria = new XElement("destinySwitchCriteria", this.destinySwitchCriteria);
			element.Add(switch_criteria);
			
			XElement switch_target_value = new XElement("destinySwitchTargetValue", this.destinySwitchTargetValue);
			element.Add(switch_target_value);

			XElement is_normal_switch = new XElement("isNormalSwitch", this.isNormalSwitch);
			element.Add(is_normal_switch);
		}
		
		// additional stats
		XElement hp = new XElement("additionalHPPercent", this.additionalHPPercent);
		element.Add(hp);
		
		XElement atk = new XElement("additionalATKPercent", this.additionalATKPercent);
		element.Add(atk);
		
		XElement overrideMerchantType = new XElement("overrideMerchantType", this.overrideMerchantType);
		element.Add(overrideMerchantType);
		
		XElement merchantType = new XElement("merchantType", (int)this.merchantType);
		element.Add(merchantType);

		// custom stats
		if (customStatUnsafe != null && customStatUnsafe.Length > 0)
		{
			XElement customStats = new XElement("customStatUnsafe");
			foreach (var i in customStatUnsafe)
			{
				XElement item = new XElement("item");
				item.Add(new XElement("id", i.id));
				item.Add(new XElement("value", i.value));
				customStats.Add(item);
			}
			element.Add(customStats);
		}
		
		// spawn parameter
		if (!string.IsNullOrWhiteSpace(this.spawnParameter))
		{
			XElement spawnParam = new XElement("spawnParameter", this.spawnParameter);
			element.Add(spawnParam);
		}
		
		return element;
	}

	/// <summary>
	/// Expects a parent element that contains the socialAvatarSpawner element produced by Export,
	/// not that element itself. Missing children keep the current field values, with the exceptions
	/// noted below. bool.Parse and int.Parse throw on malformed text, and nothing here catches
	/// that.
	/// </summary>
	public void Import(XElement element)
	{
		// 저장된 데이터를 object에 적용해 줍니다.
		XElement sub = element.Element("socialAvatarSpawner");
		
		XAttribute soicalIDAtt = sub.Attribute("socialID");
		if (soicalIDAtt != null)
		{
			this.socialID = SocialIDDatabase.FindByName(soicalIDAtt.Value);
		}
		
		XElement is_dead = sub.Element("startsDead");
		if (is_dead != null)
		{
			this.startsDead = bool.Parse(is_dead.Value);
		}

		XElement role = sub.Element("roleOverride");
		if (role != null)
		{
			this.roleOverride = SocialIDDatabase.FindRoleByName(role.Value);
		}
		
		// switch
		XElement dsc = sub.Element("destinySwitchCriteria");
		if (dsc != null)
		{
			this.destinySwitchCriteria = dsc.Value;
			
			// When the criteria is present but these elements are absent, the target value and
			// isNormalSwitch both fall back to true.
			XElement dstv = sub.Element("destinySwitchTargetValue");
			if (dstv != null)
			{
				this.destinySwitchTargetValue = bool.Parse(dstv.Value);
			}
			else
			{
				this.destinySwitchTargetValue = true;
			}
			
			XElement normalSwitch = sub.Element("isNormalSwitch");
			if (normalSwitch != null)
			{
				this.isNormalSwitch = bool.Parse(normalSwitch.Value);
			}
			else
			{
				this.isNormalSwitch = true;
			}
		}

		// additional stats
		XElement hp = sub.Element("additionalHPPercent");
		if (hp != null)
		{
			this.additionalHPPercent = int.Parse(hp.Value);
		}
		
		XElement atk = sub.Element("additionalATKPercent");
		if (atk != null)
		{
			this.additionalATKPercent = int.Parse(atk.Value);
		}
		
		XElement overrideMerchantType = sub.Element("overrideMerchantType");
		if (overrideMerchantType != null)
		{
			this.overrideMerchantType = bool.Parse(overrideMerchantType.Value);
		}
		
		XElement merchantType = sub.Element("merchantType");
		if (merchantType != null)
		{
			this.merchantType = (EProceduralMerchantType)int.Parse(merchantType.Value);
		}

		// custom stat unsafe
		XElement customStats = sub.Element("customStatUnsafe");
		if (customStats != null)
		{
			var stats = new System.Collections.Generic.List<CustomStatUnsafeMetadata>();
			foreach (var item in customStats.Elements("item"))
			{
				// Items missing either id or value are dropped.
				XElement idElement = item.Element("id");
				XElement valueElement = item.Element("value");
				if (idElement != null && valueElement != null)
				{
					stats.Add(new CustomStatUnsafeMetadata
					{
						id = idElement.Value,
						value = int.Parse(valueElement.Value)
					});
				}
			}
			this.customStatUnsafe = stats.ToArray();
		}
		else
		{
			// Unlike the other fields, an absent list clears any existing custom stats.
			this.customStatUnsafe = new CustomStatUnsafeMetadata[0];
		}
		
		// spawn parameter
		XElement spawnParam = sub.Element("spawnParameter");
		if (spawnParam != null)
		{
			this.spawnParameter = spawnParam.Value;
		}
	}



	private Timer changeNpcIconTimer = new Timer(0.5f);

	public void SetRandomID(int id)
	{
		this.RandomID = id;
		// RandomID is stored on every instance. Only the server acts on it, and only when
		// spawnTime is SetRandomID, so the spawned avatar receives this id.
		if (this.isServer)
		{
			if (this.spawnTime == ESpawnTime.SetRandomID)
			{
				if (enableSpawn == false)
					return;
				
				// handle switch.
				if (string.IsNullOrWhiteSpace(this.destinySwitchCriteria) == false)
				{
					if (this.isNormalSwitch)
					{
						if (SwitchManager.GetSwitch(this.destinySwitchCriteria) != this.destinySwitchTargetValue)
							return;
					}
					else
					{
						if (SwitchManager.GetDestinySwitch(this.destinySwitchCriteria) != this.destinySwitchTargetValue)
							return;
					}
					
				}
				
				this.ManualSpawn();
			}
		}
	}
	
	#region Loading Weaver

	// override to return true!
	public override bool Weaved()
	{
		return true;
	}

	#endregion
}
