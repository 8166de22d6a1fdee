/*
 * Reads the "location_unlocks" TSV resource into LocationUnlock objects, skipping the header row
 * and reading one unlock per remaining row by column position. The letter and star columns are
 * required and are joined into a TierID. The other columns fall back to defaults when a cell is
 * absent.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using TSVParser;

public class LocationUnlockParser 
{		
	public static List<LocationUnlock> parse()
	{
		IEnumerable<string[]> parsedResults = TSVParser.parser.parseResource("location_unlocks");
		IEnumerable<string[]> rows = parsedResults.Skip(1);
		return rows.Select(line => {
			LocationUnlock l = new LocationUnlock();
			l.LetterReq = TSVExtracting.asString(line, 0, TSVExtracting.toError<string>(line));
			l.StarReq = TSVExtracting.asInt(line, 1, TSVExtracting.toError<int>(line));
			// For example, a letter "B" with star 2 parses the enum member named "B2". A joined
			// name that TierID lacks makes Enum.Parse throw and aborts the whole parse.
			l.TierReq = (TierID)Enum.Parse(typeof(TierID), l.LetterReq + l.StarReq);
			l.Location = TSVExtracting.asString(line, 2, _ => string.Empty);
			l.FemaleClothID = TSVExtracting.asString(line, 3, _ => string.Empty);
			l.MaleClothID = TSVExtracting.asString(line, 4, _ => string.Empty);
			l.GemReward = Reward.parseReward(TSVExtracting.asString(line, 5, _ => "noneX1"));
			l.LocKey = TSVExtracting.asString(line, 6, _ => string.Empty);
			return l;
		}).ToList();
	}
}
