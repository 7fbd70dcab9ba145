/*
 * Enumerates three terrain feature kinds: mountains, hills and plateaus, for serialized selection.
 */
using System;

[Serializable]
public enum FeatureType
{
	Mountains,
	Hills,
	Plateaus
}
