/*
 * Reads the "co_stars" table resource and turns each row after the header into a CoStar record.
 * Columns 0 to 6 map in order to the id, display name, four social link URLs and charity text.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CoStar{
	public string Id;
	public string DisplayName;
	public string YouTubeLinkURL;
	public string FacebookLinkURL;
	public string InstagramLinkURL;
	public string TwitchLinkURL;
	public string Charity;
}

public class CoStarParser
{
	public static List<CoStar> parseCoStars()
	{
		var all = TSVParser.parser.parseResource("co_stars");
		// The first row is a header, so it is skipped and only data rows become co-stars.
		var lines = all.Skip(1);

		return lines.Select(line => new CoStar {
			Id = line.asString(0, TSVExtracting.toError(line)),
			DisplayName = line.asString(1, TSVExtracting.toError(line)),
			YouTubeLinkURL = line.asString(2, TSVExtracting.toError(line)),
			FacebookLinkURL = line.asString(3, TSVExtracting.toError(line)),
			InstagramLinkURL = line.asString(4, TSVExtracting.toError(line)),
			TwitchLinkURL = line.asString(5, TSVExtracting.toError(line)),
			Charity = line.asString(6, TSVExtracting.toError(line))
		}).ToList();
	}
}
