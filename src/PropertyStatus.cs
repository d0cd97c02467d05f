/*
 * Tracks when an applied property ends, as an absolute day stamp where 0 means never. The
 * one-argument constructor rolls an expiry, and the two-argument one restores a stored one.
 */
using UnityEngine;


public class PropertyStatus
{
	public Property property;

	public int expires;

	public PropertyStatus(Property property)
	{
		this.property = property;
		UpdateExpire();
    }

	public PropertyStatus(Property property, int expires)
    {
		this.property = property;
		this.expires = expires;
	}

	public void UpdateExpire()
	{
		if (property.durationType == PropertyDurationType.Persistent)
		{
			expires = 0;
			return;
		}
		if (property.durationType == PropertyDurationType.Days)
		{
			// A new roll replaces the expiry only if it is later, so reapplying extends and never
			// shortens. For example, an expiry of 20 and a roll of 15 keeps 20.
			int newExpires = Game.game.calendar.GetDayStamp() + Game.GetRandom(property.minduration, property.maxduration);
			if (newExpires > expires)
			{
				expires = newExpires;
				return;
			}
		}
    }

	public string GetName()
	{
		return property.GetName();
	}

	public bool IsExpired()
	{
		if (expires == 0)
		{
			return false;
		}
		return Game.game.calendar.GetDayStamp() >= expires;
	}

	public string FormatDuration(bool timeicon = false)
	{
		string str = "";
		if (timeicon)
		{
			str += "<sprite=\"icon_collector\" index=40>";
        }
		if (expires == 0)
		{
			str += "(Persistent)";
		}
		else
		{
			int daysLeft = expires - Game.game.calendar.GetDayStamp();
			str = str + "<b>" + daysLeft.ToString() + ((daysLeft == 1) ? " day" : " days") + "</b>";
        }
		return str;
	}
}
