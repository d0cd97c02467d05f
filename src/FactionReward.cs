/*
 * Keeps the rewards of a faction tier by resolving each UID to a Container or a Property. Claimed
 * rewards hold one of the two, and ClaimedRewardSave converts them to UID strings for saving; the
 * ClaimedReward constructor that takes a save reverses this.
 */
using System;
using System.Collections.Generic;
using Vagrus.Data;

using UnityEngine;

[Serializable]
public class FactionReward
{
    public int tier;
    public List<Container> containers;
    public List<Property> statuses;

    public FactionReward(int tier, List<string> uids)
    {
        this.tier = tier;
        this.containers = new List<Container>();
        this.statuses = new List<Property>();
        // Each UID is tried as a Container first and only then as a Property; a UID matching
        // neither is dropped.
        foreach (string uid in uids)
        {
            var cont = Container.FindByUID(uid);
            if (cont) containers.Add(cont);
            else
            {
                var stat = Property.FindByUID(uid);
                if (stat) statuses.Add(stat);
            }
        }
    }
    public List<Container> GetContainers()
    {
        return containers;
    }
    public List<Property> GetStatuses()
    {
        return statuses;
    }
}

public class ClaimedReward
{
    public int tier;
    public Container container; // null if it's a status
    public Property status; // null if it's a container

    public ClaimedReward(int tier, Container container)
    {
        this.tier = tier;
        this.container = container;
    }
    public ClaimedReward(int tier, Property status)
    {
        this.tier = tier;
        this.status = status;
    }
    public ClaimedReward(ClaimedRewardSave rewardSave)
    {
        // Both lookups run on the saved strings, so which field ends up set depends on what each
        // string resolves to.
        this.tier = rewardSave.tier;
        this.container = Container.FindByUID(rewardSave.container);
        this.status = Property.FindByUID(rewardSave.status);
    }
}

[Serializable]
public class ClaimedRewardSave
{
    public int tier;
    public string container;
    public string status;
    public ClaimedRewardSave(ClaimedReward reward)
    {
        tier = reward.tier;
        // A missing container or status is stored as an empty string rather than null.
        container = reward.container ? reward.container.GetUID() : "";
        status = reward.status ? reward.status.GetUID() : "";
    }
}
