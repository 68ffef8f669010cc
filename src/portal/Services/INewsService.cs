/*
 * Declares the news contract: base CRUD, a NewsQuery-driven paged listing and an id-based toggle
 * returning a bool.
 */
using AutoMapper;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using portal.Datas;
using portal.DTOs;
using portal.Models;
using Portal_SysaLor.API.Services;

namespace portal.Services;

public interface INewsService : IBaseService<News, NewsDTO, NewsCreateDTO, NewsUpdateDTO>
{
    Task<PagedResult<NewsDTO>> GetPagedAsync(NewsQuery q);
    Task<bool> ToggleActiveAsync(int id);
}
