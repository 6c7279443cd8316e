/*
 * Exposes the picture type display keys as a read-only list of 21 entries, one for each
 * IMPictureTypes value from Other (0) to PublisherLogo (20).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalreLia.Abstractions.Helpers;
using ZalreLia.Abstractions.Types;

namespace ZalreLia
{
	public static class PictureTagTypes
	{
		public static IEnumerable<string> PictureTypes { get; } = Array.AsReadOnly(
			Enumerable.Range((int)IMPictureTypes.Other, (int)IMPictureTypes.PublisherLogo + 1)
				.Select(i => TagHelpers.PictureTypeDisplayName((IMPictureTypes)i))
				.ToArray());
	}
}
