/*
 * Converts domain rule configuration between the storage model and the transport DTO in both
 * directions, copying each rule's Id, Name, Domains, ProfileId and IsInternal and keeping rule
 * order. The two methods mirror each other, so a new rule field must be mapped in both.
 */
using System.Linq;
using Lornetec.Sweeper.Types.Storage;
using Lornetec.Sweeper.Types.Transport;

namespace Lornetec.Sweeper.Types.Extensions;

public static class DomainRulesExtensions
{
    /// <summary>
    /// A null Rules list makes Select throw rather than yielding an empty list.
    /// </summary>
    public static DomainRulesConfigDto ToDto(this DomainRulesConfig config)
    {
        return new DomainRulesConfigDto
        {
            Rules = config.Rules.Select(r => new DomainRuleDto
            {
                Id = r.Id,
                Name = r.Name,
                Domains = r.Domains,
                ProfileId = r.ProfileId,
                IsInternal = r.IsInternal
            }).ToList()
        };
    }

    public static DomainRulesConfig FromDto(this DomainRulesConfigDto dto)
    {
        return new DomainRulesConfig
        {
            Rules = dto.Rules.Select(r => new DomainRule
            {
                Id = r.Id,
                Name = r.Name,
                Domains = r.Domains,
                ProfileId = r.ProfileId,
                IsInternal = r.IsInternal
            }).ToList()
        };
    }
}
