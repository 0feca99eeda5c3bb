/*
 * Carries a hit from a first target on to nearby valid targets, then plays staggered impact
 * effects, draws a line through the chain and deals damage. On the owner, Trigger picks targets by
 * repeated nearest-first sphere searches and sends the owner's and targets' ZDO ids through the
 * Trigger RPC. Each receiver rebuilds paired target and collider lists from those ids. Visuals
 * then step along the chain, one target per HitDelay, while damage is dealt only where the view is
 * owned. FixedUpdate redraws the line each tick and, on the owner, destroys the object once
 * Lifetime runs out.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class ChainAoe : MonoBehaviour, IProjectile
{
    public float Radius = 10f;
    public int ChainCount = 5;
    public float Lifetime = 1f;
    public float HitDelay = 0.1f;
    public float ScaleMin = 1f;
    public float ScaleMax = 1f;
    public SkyheimItemData.ESkillType Skill;
    public EffectList ImpactEffects = new EffectList();

    /// <summary>
    /// Characters and Props choose the physics layers searched and which objects qualify; Owner,
    /// Friendly and Enemy then filter characters. E.g. Characters|Enemy (0x8|0x4 = 0xC) hits only
    /// characters that are hostile to the owner.
    /// </summary>
    [System.Flags]
    public enum EHitFlags
    {
        None      = 0x0,
        Owner     = 0x1,
        Friendly  = 0x2,
        Enemy     = 0x4,
        
        Characters = 0x8,
        Props = 0x10
    }
    
    public EHitFlags HitFlags;
    public LineRenderer Chain;
    public string OriginJoint;

    private ZNetView _nview;
    private Character _owner;
    private HitData _hitData;
    private int _rayMask;
    private Transform _chainOrigin;

    /// <summary>
    /// On the owner, SeekTargets fills this list and it is cleared after sending. RPC_Trigger
    /// refills it index for index with _colliders.
    /// </summary>
    private readonly List<GameObject> _targets = new List<GameObject>();
    private readonly List<Collider> _colliders = new List<Collider>();
    
    /// <summary>
    /// Slot 0 is the chain origin and slot i+1 holds the i-th target, hence ChainCount + 1 entries,
    /// sized once in Awake.
    /// </summary>
    private Vector3[] _positions;
    /// <summary>
    /// Last target the visual step has reached; UpdateChain draws up to and including it.
    /// </summary>
    private int _hitIndex;
    protected void Awake()
    {
        _positions = new Vector3[ChainCount + 1];
        Chain.useWorldSpace = true;
        _nview = GetComponentInParent<ZNetView>();
        // The RPC is registered only when the object has a network view that already has a ZDO.
        if (_nview != null && _nview.GetZDO() != null)
            _nview.Register<ZPackage>("Trigger", RPC_Trigger);
    }

    public string GetTooltipString(int itemQuality)
    {
        return string.Empty;
    }

    /// <summary>
    /// Built on first use and cached. Zero means not yet built, so with neither Characters nor
    /// Props set, each call recomputes it to zero.
    /// </summary>
    public int GetRayMask()
    {
        if (_rayMask == 0)
        {
            if (HitFlags.HasFlag(EHitFlags.Characters))
                _rayMask |= LayerMask.GetMask("character", "character_net", "character_ghost");
            if (HitFlags.HasFlag(EHitFlags.Props))
                _rayMask |= LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "hitbox", "character_noenv", "vehicle");
        }
        return _rayMask;
    }

    /// <summary>
    /// Only the owner and hit data are kept; velocity, noise and both item arguments are ignored.
    /// </summary>
    public void Setup(
        Character owner, 
        Vector3 velocity, 
        float hitNoise, 
        HitData hitData, 
        ItemDrop.ItemData item,
        ItemDrop.ItemData ammo)
    {
        _hitData = hitData;
        _owner = owner;
    }
    
    private void UpdateChain()
    {
        // The chain starts at the joint found in RPC_Trigger if there is one, else at the owner's
        // center.
        _positions[0] = _chainOrigin ? _chainOrigin.position : _owner.GetCenterPoint();
        // A slot whose collider has been destroyed keeps whatever position it held before.
        for (int i = 0; i <= _hitIndex; i++)
        {
            Collider target = _colliders[i];
            if (target != null)
                _positions[i + 1] = target.bounds.center;
        }

        // Count is origin plus targets 0 through _hitIndex, e.g. _hitIndex 2 gives 4 points.
        Chain.positionCount = _hitIndex + 2;
        Chain.SetPositions(_positions);
        // A random width each tick and a time-driven texture offset make the line flicker and
        // scroll.
        Chain.widthMultiplier = Random.Range(ScaleMin, ScaleMax);
        Chain.material.SetTextureOffset("_MainTex", Vector2.left * Time.time);
    }

    protected void FixedUpdate()
    {
        // The guard keeps UpdateChain from indexing _colliders before RPC_Trigger has filled it.
        if (_targets.Count > 0)
        {
            UpdateChain();
        }
        
        if (_nview.IsOwner())
        {
            // Counts down in fixed steps only on the owner, e.g. Lifetime 1 with 0.02 s steps
            // lasts about 50 ticks; a value of zero or below is never counted down.
            if (Lifetime > 0f)
            {
                Lifetime -= Time.fixedDeltaTime;
                if (Lifetime <= 0f)
                {
                    ZNetScene.instance.Destroy(gameObject);
                }
            }
        }
    }

    private IEnumerator StaggerVisuals()
    {
        for (int i = 0; i < _targets.Count; i++)
        {
            // Moving _hitIndex forward one target per HitDelay makes the drawn chain grow hop by
            // hop.
            _hitIndex = i;
            // A target destroyed meanwhile gets no impact effect.
            if (_colliders[i] != null)
                ImpactEffects.Create(_colliders[i].bounds.center, Quaternion.identity, null, 1f);
            yield return new WaitForSecondsRealtime(HitDelay);
        }
    }
    
    private IEnumerator StaggerDamage()
    {
        for (int i = 0; i < _targets.Count; i++)
        {
            // Waiting before each hit means damage to target i lands one HitDelay after its impact
            // effect.
            yield return new WaitForSecondsRealtime(HitDelay);
            
            GameObject other = _targets[i];
            Collider collider = _colliders[i];
            // A target that died or was destroyed during the delay is skipped.
            if (other == null || collider == null)
                continue;
            IDestructible destructible = other.GetComponent<IDestructible>();
            
            Vector3 point = collider.transform.position;
            
            // Each hit gets a shallow copy, so setting collider, direction and point per target
            // leaves the shared hit data unchanged.
            HitData hitData = CommonUtils.Clone(_hitData);
            hitData.m_hitCollider = collider;
            hitData.m_dir        = (point - transform.position).normalized;
            hitData.m_point      = point;
            destructible.Damage(hitData);
        }
    }

    /// <summary>
    /// Depth-first: takes the nearest valid collider around origin, adds it and searches again
    /// around it, so each hop is within Radius of the previous target. The break after recursion
    /// follows only one branch; it stops at ChainCount targets or when a search finds none.
    /// </summary>
    private void SeekTargets(Transform origin)
    {
        Collider[] nearbyTargets = Physics.OverlapSphere(origin.position, Radius, GetRayMask());
        // Sorting by distance from the current origin makes the first valid collider the nearest
        // one.
        System.Array.Sort(nearbyTargets, new CommonUtils.DistanceSort(origin.position));
        foreach (Collider target in nearbyTargets)
        {
            // Several colliders of one object map to the same GameObject, which IsValidTarget then
            // rejects as already chosen.
            GameObject go = Projectile.FindHitObject(target);
            if (!IsValidTarget(_owner, go)) 
                continue;
            
            _targets.Add(go);
            if (_targets.Count >= ChainCount)
                break;
            
            SeekTargets(target.transform);
            break;
        }
    }

    /// <summary>
    /// Does nothing for a null target or when this view is not owned here.
    /// </summary>
    public void Trigger(GameObject target)
    {
        if (!target || !_nview.IsOwner())
            return;

        // Write()
        // Owner
        // NumTargets..
        // Target[i]
            
        SeekTargets(target.transform);
        
        int numTargets = _targets.Count;
        ZPackage data = new ZPackage();
        // RPC_Trigger reads these fields in the same order, so the two sides must change together.
        data.Write(_owner.GetComponent<ZNetView>().GetZDO().m_uid);
        data.Write(numTargets);
        for (int i = 0; i < numTargets; i++)
        {
            ZDOID targetID = _targets[i].GetComponent<ZNetView>().GetZDO().m_uid;
            data.Write(targetID);
        }
        // Cleared before sending, so that if the owner's own RPC_Trigger arrives it rebuilds the
        // list from the ids alongside the colliders.
        _targets.Clear();
        _nview.InvokeRPC("Trigger", data);
        
        if (_owner && _owner.IsPlayer() && Skill != SkyheimItemData.ESkillType.None)
        {
            // The skill value is cast straight to the game's skill type, so the enum numbers must
            // line up.
            _owner.RaiseSkill((Skills.SkillType)Skill);
        }
    }

    /// <summary>
    /// Checks in order: destructible, not already chosen, networked, then the flag rules; an object
    /// without a Character counts as a prop.
    /// </summary>
    public bool IsValidTarget(Character owner, GameObject target)
    {
        IDestructible destructible;
        if (!target.TryGetComponent(out destructible))
            return false;

        if (_targets.Contains(target))
            return false;
        if (!target.GetComponent<ZNetView>())
            return false;
        
        Character character = target.GetComponent<Character>();
        if (character != null)
        {
            if (!HitFlags.HasFlag(EHitFlags.Characters))
                return false;

            if (!HitFlags.HasFlag(EHitFlags.Owner) && character == owner) // do not target self
                return false;
            
            // Friendly covers any character that IsEnemy reports as not hostile to the owner.
            bool isEnemy = BaseAI.IsEnemy(owner, character);
            if (!HitFlags.HasFlag(EHitFlags.Enemy) && isEnemy)
                return false;
            if (!HitFlags.HasFlag(EHitFlags.Friendly) && !isEnemy)
                return false;
        }
        else if (!HitFlags.HasFlag(EHitFlags.Props)) // terrain/trees are not characters
            return false;

        return true;
    }

    private void RPC_Trigger(long playerId, ZPackage data)
    {
        ZDOID senderID = data.ReadZDOID();
        GameObject ownerGO = ZNetScene.instance.FindInstance(senderID);
        // Without a resolved owner this peer can neither place the chain origin nor deal damage,
        // so the whole chain is dropped.
        _owner = ownerGO ? ownerGO.GetComponent<Character>() : null;
        if (_owner == null)
            return;
        if (!string.IsNullOrEmpty(OriginJoint))
            _chainOrigin = Utils.FindChild(_owner.GetVisual().transform, OriginJoint);

        int numTargets = data.ReadInt();
        for (int i = 0; i < numTargets; i++)
        {
            // transmit targets along with lightning chain
            ZDOID targetID = data.ReadZDOID();
            GameObject targetGO = ZNetScene.instance.FindInstance(targetID);
            // Skipping unresolved ids and objects without a collider keeps _targets and _colliders
            // paired by index, though the count may fall below what was sent.
            if (targetGO == null) continue;
            Collider col = targetGO.GetComponentInChildren<Collider>();
            if (col == null) continue;
            _colliders.Add(col);
            _targets.Add(targetGO);
        }
        StartCoroutine(StaggerVisuals());
        if (_nview.IsOwner())
        {
            // Damage runs only where the view is owned, so each target is hit once and not once
            // per peer.
            StartCoroutine(StaggerDamage());
        }
    }
}
