/*
 * Tests TestDataFactory's generators on their own: the counts they return, fixed leading items,
 * parent links, empty inputs and uniqueness.
 */
using MelnoLia.Deployment.Admin.Services;

namespace MelnoLia.Deployment.Admin.Tests;

public class TestDataFactoryTests
{
    private readonly TestDataFactory _factory = new();

    [Fact]
    public void The_admin_counts_toward_the_user_total()
    {
        // The SuperAdmin "testadmin" comes first and is one of the five requested users, not a
        // sixth.
        var users = _factory.GenerateUsers(5, includeSuperAdmin: true).ToList();

        Assert.Equal(5, users.Count);
        Assert.Equal("testadmin", users[0].Username);
        Assert.Contains("SuperAdmin", users[0].Roles);
    }

    [Fact]
    public void Ten_fixed_top_level_categories_come_first_then_sub_categories_under_them()
    {
        // Asking for 13 gives the 10 fixed top-level categories plus 3 children of them; asking
        // for 3 gives exactly 3.
        var categories = _factory.GenerateCategories(13).ToList();

        var top = categories.Take(10).ToList();
        Assert.All(top, c => Assert.Null(c.ParentId));
        Assert.Equal("Electronics", top[0].Name);
        Assert.All(categories.Skip(10), c => Assert.Contains(top, t => t.Id == c.ParentId));
        Assert.Equal(3, _factory.GenerateCategories(3).Count());
    }

    [Fact]
    public void No_orders_or_reviews_without_customers_and_products()
    {
        // With no customers or no products, orders and reviews come back empty.
        Assert.Empty(_factory.GenerateOrders(5, [], ["p1"]));
        Assert.Empty(_factory.GenerateOrders(5, ["c1"], []));
        Assert.Empty(_factory.GenerateReviews(5, ["p1"], []));
        Assert.Empty(_factory.GenerateReviews(5, [], ["c1"]));

        var orders = _factory.GenerateOrders(3, ["c1"], ["p1", "p2"]).ToList();
        Assert.Equal(3, orders.Count);
        // Each order's Subtotal equals the sum of its item totals.
        Assert.All(orders, o => Assert.Equal(o.Items.Sum(i => i.Total), o.Subtotal));
    }

    [Fact]
    public void Discount_codes_are_unique_within_a_call()
    {
        var codes = _factory.GenerateDiscounts(30).Select(d => d.Code).ToList();

        Assert.Equal(codes.Count, codes.Distinct().Count());
    }

    [Fact]
    public void At_most_five_shipping_methods()
    {
        // The count is capped at five, and zero gives none.
        Assert.Equal(5, _factory.GenerateShippingMethods(10).Count());
        Assert.Equal(2, _factory.GenerateShippingMethods(2).Count());
        Assert.Empty(_factory.GenerateShippingMethods(0));
    }
}
