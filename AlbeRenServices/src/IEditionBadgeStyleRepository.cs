/*
 * Storage contract for edition badge styles, looked up and deleted by edition name, with an
 * EnsureCreatedAsync setup step.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using AlbeRen.AlbeRenServices.Models;

namespace AlbeRen.AlbeRenServices;

public interface IEditionBadgeStyleRepository
{
    Task EnsureCreatedAsync();
    Task<List<EditionBadgeStyle>> GetAllAsync();
    Task<EditionBadgeStyle?> GetByEditionNameAsync(string editionName);
    Task SaveAsync(EditionBadgeStyle style);
    Task<bool> DeleteAsync(string editionName);
}
