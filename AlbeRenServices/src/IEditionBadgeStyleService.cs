/*
 * Service contract for edition badge styles, offering lookup, save and delete by edition name
 * after InitializeAsync.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using AlbeRen.AlbeRenServices.Models;

namespace AlbeRen.AlbeRenServices;

public interface IEditionBadgeStyleService
{
    Task InitializeAsync();
    Task<List<EditionBadgeStyle>> LoadAllAsync();
    Task<EditionBadgeStyle?> GetByEditionNameAsync(string editionName);
    Task SaveAsync(EditionBadgeStyle style);
    Task<bool> DeleteAsync(string editionName);
}
